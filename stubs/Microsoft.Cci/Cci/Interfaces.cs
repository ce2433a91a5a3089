// Stand-in for the interfaces of CCI's MetadataModel that 024 uses (names, hosts, units,
// namespaces, types, members, method bodies, custom attributes), with only the members it reads.
using System;
using System.Collections.Generic;

namespace Microsoft.Cci
{
	public interface IName
	{
		string Value { get; }
		int UniqueKey { get; }
	}

	public interface INameTable
	{
		IName Ctor { get; }
		IName Cctor { get; }
		IName value { get; }
		IName GetNameFor(string name);
	}

	/// <summary>
	/// Empty in this stub, unlike CCI's IInternFactory, which declares methods that give interned
	/// keys for assemblies, modules, methods and types.
	/// </summary>
	public interface IInternFactory
	{
	}

	public interface IPlatformType
	{
		INamespaceTypeReference SystemBoolean { get; }
		INamespaceTypeReference SystemChar { get; }
		INamespaceTypeReference SystemDateTime { get; }
		INamespaceTypeReference SystemDBNull { get; }
		INamespaceTypeReference SystemDecimal { get; }
		INamespaceTypeReference SystemFloat32 { get; }
		INamespaceTypeReference SystemFloat64 { get; }
		INamespaceTypeReference SystemInt8 { get; }
		INamespaceTypeReference SystemInt16 { get; }
		INamespaceTypeReference SystemInt32 { get; }
		INamespaceTypeReference SystemInt64 { get; }
		INamespaceTypeReference SystemNullable { get; }
		INamespaceTypeReference SystemObject { get; }
		INamespaceTypeReference SystemString { get; }
		INamespaceTypeReference SystemType { get; }
		INamespaceTypeReference SystemUInt8 { get; }
		INamespaceTypeReference SystemUInt16 { get; }
		INamespaceTypeReference SystemUInt32 { get; }
		INamespaceTypeReference SystemUInt64 { get; }
		INamespaceTypeReference SystemVoid { get; }
	}

	/// <summary>
	/// Declares only these members, unlike CCI's IMetadataHost, which also declares more, among
	/// them ways to load modules and units.
	/// </summary>
	public interface IMetadataHost
	{
		INameTable NameTable { get; }
		IInternFactory InternFactory { get; }
		IPlatformType PlatformType { get; }
		AssemblyIdentity CoreAssemblySymbolicIdentity { get; }
		IAssembly LoadAssembly(AssemblyIdentity assemblyIdentity);
	}

	public interface IMetadataReaderHost : IMetadataHost
	{
	}

	public interface IUnitReference
	{
	}

	public interface IAssemblyReference : IUnitReference
	{
		AssemblyIdentity AssemblyIdentity { get; }
	}

	public interface IUnit : IUnitReference
	{
	}

	public interface IModule : IUnit
	{
	}

	public interface IAssembly : IModule, IAssemblyReference
	{
	}

	public interface IUnitNamespaceReference
	{
	}

	public interface IRootUnitNamespaceReference : IUnitNamespaceReference
	{
		IUnitReference Unit { get; }
	}

	public interface INestedUnitNamespaceReference : IUnitNamespaceReference
	{
		IUnitNamespaceReference ContainingUnitNamespace { get; }
		IName Name { get; }
	}

	public interface IUnitNamespace : IUnitNamespaceReference
	{
	}

	/// <summary>
	/// Only IsValueType here; CCI's ITypeReference also declares members such as ResolvedType,
	/// TypeCode and InternedKey.
	/// </summary>
	public interface ITypeReference
	{
		bool IsValueType { get; }
	}

	public interface INamedTypeReference : ITypeReference
	{
		IName Name { get; }
	}

	public interface INamespaceTypeReference : INamedTypeReference
	{
		IUnitNamespaceReference ContainingUnitNamespace { get; }
		ushort GenericParameterCount { get; }
	}

	public interface IGenericTypeInstanceReference : ITypeReference
	{
		ITypeReference GenericType { get; }
		IEnumerable<ITypeReference> GenericArguments { get; }
	}

	public interface IArrayTypeReference : ITypeReference
	{
		ITypeReference ElementType { get; }
	}

	public interface ITypeDefinition : ITypeReference
	{
		IEnumerable<IMethodDefinition> Methods { get; }
	}

	public interface INamedTypeDefinition : ITypeDefinition, INamedTypeReference
	{
		IEnumerable<INestedTypeDefinition> NestedTypes { get; }
	}

	public interface INamespaceTypeDefinition : INamedTypeDefinition
	{
	}

	public interface INestedTypeDefinition : INamedTypeDefinition
	{
	}

	/// <summary>
	/// Only the return type here; CCI's ISignature also carries the calling convention and the
	/// parameters.
	/// </summary>
	public interface ISignature
	{
		ITypeReference Type { get; }
	}

	public interface IMethodReference : ISignature
	{
		ITypeReference ContainingType { get; }
		IName Name { get; }
		IMethodDefinition ResolvedMethod { get; }
	}

	public interface IMethodDefinition : IMethodReference
	{
		IEnumerable<IParameterDefinition> Parameters { get; }
		bool IsStatic { get; }
	}

	public interface ISpecializedMethodReference : IMethodReference
	{
		IMethodReference UnspecializedVersion { get; }
	}

	public interface IParameterDefinition
	{
		IName Name { get; }
		ITypeReference Type { get; }
		ushort Index { get; }
	}

	public interface IFieldReference
	{
		IName Name { get; }
		ITypeReference Type { get; }
		bool IsStatic { get; }
	}

	public interface IFieldDefinition : IFieldReference
	{
	}

	public interface IPropertyDefinition
	{
		IName Name { get; }
		ITypeReference Type { get; }
	}

	public interface ILocalDefinition
	{
		ITypeReference Type { get; }
	}

	public interface ILocation
	{
	}

	public interface IOperation
	{
		OperationCode OperationCode { get; }
		object Value { get; }
		uint Offset { get; }
	}

	public interface IMethodBody
	{
		IEnumerable<IOperation> Operations { get; }
		IEnumerable<ILocalDefinition> LocalVariables { get; }
		ushort MaxStack { get; }
	}

	public interface ICustomAttribute
	{
		IMethodReference Constructor { get; }
		IEnumerable<IMetadataExpression> Arguments { get; }
	}

	public interface IMetadataExpression
	{
		ITypeReference Type { get; }
	}

	public interface IMetadataConstant : IMetadataExpression
	{
		object Value { get; }
	}

	public interface IMetadataTypeOf : IMetadataExpression
	{
		ITypeReference TypeToGet { get; }
	}

	public interface IMetadataNamedArgument : IMetadataExpression
	{
		IName ArgumentName { get; }
		IMetadataExpression ArgumentValue { get; }
		bool IsField { get; }
	}
}
