// Stand-in for the enumerations of CCI's MetadataModel that 024 uses: CallingConvention, ModuleKind,
// PrimitiveTypeCode, TypeMemberVisibility (numbered as 020's DescriptorVisibility, which casts to it).
using System;

namespace Microsoft.Cci
{
	[Flags]
	public enum CallingConvention
	{
		Default = 0x00,
		C = 0x01,
		Standard = 0x02,
		ThisCall = 0x03,
		FastCall = 0x04,
		ExtraArguments = 0x05,
		Generic = 0x10,
		HasThis = 0x20,
		ExplicitThis = 0x40,
	}

	public enum ModuleKind
	{
		ConsoleApplication,
		WindowsApplication,
		DynamicallyLinkedLibrary,
		ManifestResourceFile,
		UnmanagedDynamicallyLinkedLibrary,
	}

	public enum PrimitiveTypeCode
	{
		Boolean,
		Char,
		Int8,
		Float32,
		Float64,
		Int16,
		Int32,
		Int64,
		IntPtr,
		Pointer,
		Reference,
		UInt8,
		UInt16,
		UInt32,
		UInt64,
		UIntPtr,
		Void,
		NotPrimitive,
		Invalid,
	}

	public enum TypeMemberVisibility
	{
		Default = 0x00,
		Assembly = 0x01,
		Family = 0x02,
		FamilyAndAssembly = 0x03,
		FamilyOrAssembly = 0x04,
		Other = 0x05,
		Private = 0x06,
		Public = 0x07,
		Mask = 0x0f,
	}
}
