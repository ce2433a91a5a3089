// Stand-in for Microsoft.Cci.PlatformType (CCI MetadataHelper): references to the core library's
// types (namespace System of the host's core assembly).
using System;
using System.Collections.Concurrent;

namespace Microsoft.Cci
{
	/// <summary>
	/// Offers only these twenty type references; CCI's PlatformType also offers others, such as
	/// SystemArray, SystemEnum, SystemValueType and SystemIntPtr.
	/// </summary>
	public sealed class PlatformType : IPlatformType
	{
		private readonly IMetadataHost host;
		private readonly Lazy<IUnitNamespaceReference> systemNamespace;

		public PlatformType(IMetadataHost host)
		{
			this.host = host ?? throw new ArgumentNullException(nameof(host));
			systemNamespace = new Lazy<IUnitNamespaceReference>(() => new Immutable.NestedUnitNamespaceReference(
				new Immutable.RootUnitNamespaceReference(new Immutable.AssemblyReference(host, host.CoreAssemblySymbolicIdentity, false, false)),
				host.NameTable.GetNameFor("System")));
		}

		private readonly ConcurrentDictionary<string, INamespaceTypeReference> types = new ConcurrentDictionary<string, INamespaceTypeReference>();

		private INamespaceTypeReference Create(string name, bool isValueType, PrimitiveTypeCode typeCode, ushort genericParameterCount = 0)
		{
			// One reference per type, as CCI hands out: callers key caches on them.
			return types.GetOrAdd(name, key => new Immutable.NamespaceTypeReference(host, systemNamespace.Value, host.NameTable.GetNameFor(key),
				genericParameterCount, false, isValueType, true, typeCode));
		}

		public INamespaceTypeReference SystemBoolean => Create("Boolean", true, PrimitiveTypeCode.Boolean);
		public INamespaceTypeReference SystemChar => Create("Char", true, PrimitiveTypeCode.Char);
		public INamespaceTypeReference SystemDateTime => Create("DateTime", true, PrimitiveTypeCode.NotPrimitive);
		public INamespaceTypeReference SystemDBNull => Create("DBNull", false, PrimitiveTypeCode.NotPrimitive);
		public INamespaceTypeReference SystemDecimal => Create("Decimal", true, PrimitiveTypeCode.NotPrimitive);
		public INamespaceTypeReference SystemFloat32 => Create("Single", true, PrimitiveTypeCode.Float32);
		public INamespaceTypeReference SystemFloat64 => Create("Double", true, PrimitiveTypeCode.Float64);
		public INamespaceTypeReference SystemInt8 => Create("SByte", true, PrimitiveTypeCode.Int8);
		public INamespaceTypeReference SystemInt16 => Create("Int16", true, PrimitiveTypeCode.Int16);
		public INamespaceTypeReference SystemInt32 => Create("Int32", true, PrimitiveTypeCode.Int32);
		public INamespaceTypeReference SystemInt64 => Create("Int64", true, PrimitiveTypeCode.Int64);
		public INamespaceTypeReference SystemNullable => Create("Nullable", true, PrimitiveTypeCode.NotPrimitive, 1);
		public INamespaceTypeReference SystemObject => Create("Object", false, PrimitiveTypeCode.NotPrimitive);
		public INamespaceTypeReference SystemString => Create("String", false, PrimitiveTypeCode.NotPrimitive);
		public INamespaceTypeReference SystemType => Create("Type", false, PrimitiveTypeCode.NotPrimitive);
		public INamespaceTypeReference SystemUInt8 => Create("Byte", true, PrimitiveTypeCode.UInt8);
		public INamespaceTypeReference SystemUInt16 => Create("UInt16", true, PrimitiveTypeCode.UInt16);
		public INamespaceTypeReference SystemUInt32 => Create("UInt32", true, PrimitiveTypeCode.UInt32);
		public INamespaceTypeReference SystemUInt64 => Create("UInt64", true, PrimitiveTypeCode.UInt64);
		public INamespaceTypeReference SystemVoid => Create("Void", true, PrimitiveTypeCode.Void);
	}
}
