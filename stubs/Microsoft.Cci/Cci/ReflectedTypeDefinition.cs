// Part of the Microsoft.Cci stand-in: a type definition of a loaded assembly, backed by
// System.Type (its methods and constructors as IMethodDefinition).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Cci
{
	internal sealed class ReflectedTypeDefinition : INamespaceTypeDefinition, INestedTypeDefinition, INamespaceTypeReference
	{
		private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		private ReflectedTypeDefinition(IMetadataHost host, Type type)
		{
			Host = host;
			Type = type;
			Name = host.NameTable.GetNameFor(type.Name);
		}

		public static ReflectedTypeDefinition Create(IMetadataHost host, Type type)
		{
			if (host == null) throw new ArgumentNullException(nameof(host));
			if (type == null) throw new ArgumentNullException(nameof(type));

			return new ReflectedTypeDefinition(host, type);
		}

		public IMetadataHost Host { get; }

		public Type Type { get; }

		public IName Name { get; }

		public bool IsValueType => Type.IsValueType;

		/// <summary>
		/// This is fixed at 0, even for a generic type such as List`1. CCI gives the type's real
		/// number of generic parameters.
		/// </summary>
		public ushort GenericParameterCount => 0;

		public IUnitNamespaceReference ContainingUnitNamespace
		{
			get
			{
				var assembly = new Immutable.AssemblyReference(Host, new AssemblyIdentity(UnitHelper.GetAssemblyIdentity(Type.Assembly.GetName(), Host), Type.Assembly.Location), false, false);
				IUnitNamespaceReference result = new Immutable.RootUnitNamespaceReference(assembly);
				return string.IsNullOrEmpty(Type.Namespace) ? result : new Immutable.NestedUnitNamespaceReference(result, Host.NameTable.GetNameFor(Type.Namespace));
			}
		}

		public IEnumerable<IMethodDefinition> Methods
		{
			get
			{
				return Type.GetConstructors(AllMembers).Cast<MethodBase>()
					.Concat(Type.GetMethods(AllMembers))
					.Select(method => (IMethodDefinition)new ReflectedMethodDefinition(Host, method))
					.ToList();
			}
		}

		public IEnumerable<INestedTypeDefinition> NestedTypes
		{
			get { return Type.GetNestedTypes(AllMembers).Select(nested => (INestedTypeDefinition)Create(Host, nested)).ToList(); }
		}

		public override bool Equals(object obj)
		{
			return obj is ReflectedTypeDefinition other && other.Type == Type;
		}

		public override int GetHashCode()
		{
			return Type.GetHashCode();
		}

		public override string ToString()
		{
			return Type.FullName;
		}
	}
}
