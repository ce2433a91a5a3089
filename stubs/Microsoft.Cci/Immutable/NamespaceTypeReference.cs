// Stand-in for Microsoft.Cci.Immutable.NamespaceTypeReference (CCI MetadataHelper): a reference to
// a top-level type by namespace, name and generic arity.
using System;

namespace Microsoft.Cci.Immutable
{
	/// <summary>
	/// Holds a top-level type reference's namespace, name, arity and flags as given; equality, hash
	/// code and text all come from TypeHelper.GetTypeName, so references with the same full name,
	/// including any `n arity, compare equal.
	/// </summary>
	public sealed class NamespaceTypeReference : INamespaceTypeReference
	{
		public NamespaceTypeReference(IMetadataHost host, IUnitNamespaceReference containingUnitNamespace, IName name,
			ushort genericParameterCount, bool isEnum, bool isValueType, bool mangleName, PrimitiveTypeCode typeCode)
		{
			Host = host;
			ContainingUnitNamespace = containingUnitNamespace ?? throw new ArgumentNullException(nameof(containingUnitNamespace));
			Name = name ?? throw new ArgumentNullException(nameof(name));
			GenericParameterCount = genericParameterCount;
			IsEnum = isEnum;
			IsValueType = isValueType;
			MangleName = mangleName;
			TypeCode = typeCode;
		}

		public IMetadataHost Host { get; }

		public IUnitNamespaceReference ContainingUnitNamespace { get; }

		public IName Name { get; }

		public ushort GenericParameterCount { get; }

		public bool IsEnum { get; }

		public bool IsValueType { get; }

		public bool MangleName { get; }

		public PrimitiveTypeCode TypeCode { get; }

		/// <summary>
		/// The metadata name: a generic type's name gets its arity as `n unless it has it already.
		/// </summary>
		public static string GetMangledName(INamespaceTypeReference type)
		{
			var name = type.Name.Value;
			var suffix = "`" + type.GenericParameterCount;
			var mangle = !(type is NamespaceTypeReference reference) || reference.MangleName;
			return mangle && type.GenericParameterCount > 0 && !name.EndsWith(suffix, StringComparison.Ordinal) ? name + suffix : name;
		}

		public override bool Equals(object obj)
		{
			return obj is NamespaceTypeReference other && TypeHelper.GetTypeName(other) == TypeHelper.GetTypeName(this);
		}

		public override int GetHashCode()
		{
			return TypeHelper.GetTypeName(this).GetHashCode();
		}

		public override string ToString()
		{
			return TypeHelper.GetTypeName(this);
		}
	}
}
