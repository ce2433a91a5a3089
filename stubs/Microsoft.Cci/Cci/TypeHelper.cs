// Stand-in for Microsoft.Cci.TypeHelper (CCI MetadataHelper): method look-up by name and parameter
// types, and the full names the look-up compares.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Cci
{
	public static class TypeHelper
	{
		/// <summary>
		/// The method of the type with the name and exactly these parameter types; null when none.
		/// </summary>
		public static IMethodDefinition GetMethod(ITypeDefinition declaringType, IName methodName, params ITypeReference[] parameterTypes)
		{
			if (declaringType == null) throw new ArgumentNullException(nameof(declaringType));
			if (methodName == null) throw new ArgumentNullException(nameof(methodName));

			var wanted = (parameterTypes ?? new ITypeReference[0]).Select(GetTypeName).ToList();
			return declaringType.Methods.FirstOrDefault(method => method.Name == methodName
				&& method.Parameters.Select(parameter => GetTypeName(parameter.Type)).SequenceEqual(wanted));
		}

		/// <summary>
		/// Namespace-qualified name of a type reference (generic arity as `n), as reflection spells it.
		/// </summary>
		public static string GetTypeName(ITypeReference type)
		{
			switch (type)
			{
				case null:
					return string.Empty;
				case ReflectedTypeDefinition reflected:
					return reflected.Type.FullName ?? reflected.Type.Name;
				case INamespaceTypeReference namespaceType:
					var ns = GetNamespaceName(namespaceType.ContainingUnitNamespace);
					var name = Immutable.NamespaceTypeReference.GetMangledName(namespaceType);
					return string.IsNullOrEmpty(ns) ? name : ns + "." + name;
				case IGenericTypeInstanceReference instance:
					return GetTypeName(instance.GenericType) + "[" + string.Join(",", instance.GenericArguments.Select(argument => "[" + GetTypeName(argument) + "]")) + "]";
				case IArrayTypeReference array:
					return GetTypeName(array.ElementType) + "[]";
				case INamedTypeReference named:
					return named.Name.Value;
				default:
					return type.ToString();
			}
		}

		internal static string GetNamespaceName(IUnitNamespaceReference unitNamespace)
		{
			var names = new List<string>();
			for (var current = unitNamespace; current != null;)
			{
				var nested = current as INestedUnitNamespaceReference;
				if (nested == null)
				{
					break;
				}

				names.Insert(0, nested.Name.Value);
				current = nested.ContainingUnitNamespace;
			}

			return string.Join(".", names);
		}

		internal static IUnitReference GetUnit(IUnitNamespaceReference unitNamespace)
		{
			for (var current = unitNamespace; current != null;)
			{
				if (current is IRootUnitNamespaceReference root)
				{
					return root.Unit;
				}

				current = (current as INestedUnitNamespaceReference)?.ContainingUnitNamespace;
			}

			return null;
		}
	}
}
