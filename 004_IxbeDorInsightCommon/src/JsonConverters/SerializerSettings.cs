using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxbeDor.Insight.Common.JsonConverters
{
    /// <summary>
    /// The Json.NET settings of the product. Type names are written where the runtime type differs
    /// from the declared one, and always for classes marked <see cref="JsonIncludeTypeAttribute"/>,
    /// so derived documents and components are read back as themselves. Reading accepts type
    /// names only of the product's own types and of plain system values and collections.
    /// </summary>
    public static class SerializerSettings
    {
        private static readonly IContractResolver Resolver = new IncludeTypeContractResolver();
        private static readonly ISerializationBinder Binder = new KnownTypesBinder();

        public static Newtonsoft.Json.JsonSerializerSettings JsonSerializerSettings()
        {
            return Create(false);
        }

        /// <summary>
        /// Settings for writing value: when its class is marked JsonIncludeType, the type name is
        /// written for it too.
        /// </summary>
        public static Newtonsoft.Json.JsonSerializerSettings JsonSerializerSettings(this object value)
        {
            return Create(value != null && IsIncludeType(value.GetType()));
        }

        public static Newtonsoft.Json.JsonSerializerSettings JsonDeserializerSettings()
        {
            return Create(false);
        }

        private static Newtonsoft.Json.JsonSerializerSettings Create(bool includeRootType)
        {
            var referenceResolver = new CustomReferenceResolver();
            return new Newtonsoft.Json.JsonSerializerSettings
            {
                ReferenceResolverProvider = () => referenceResolver,
                TypeNameHandling = includeRootType ? TypeNameHandling.Objects : TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ContractResolver = Resolver,
                SerializationBinder = Binder,
            };
        }

        internal static bool IsIncludeType(Type type)
        {
            return type != null && type.GetCustomAttributes(typeof(JsonIncludeTypeAttribute), true).Length != 0;
        }

        /// <summary>
        /// Writes type names for members (and items) whose declared type is marked JsonIncludeType.
        /// </summary>
        private sealed class IncludeTypeContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (property.TypeNameHandling == null && IsIncludeType(property.PropertyType))
                    property.TypeNameHandling = TypeNameHandling.Objects;

                var itemType = GetItemType(property.PropertyType);
                if (property.ItemTypeNameHandling == null && IsIncludeType(itemType))
                    property.ItemTypeNameHandling = TypeNameHandling.Objects;

                return property;
            }

            private static Type GetItemType(Type type)
            {
                if (type == null || type == typeof(string))
                    return null;
                if (type.IsArray)
                    return type.GetElementType();

                return type.GetInterfaces().Concat(type.IsInterface ? new[] { type } : Type.EmptyTypes)
                    .Where(item => item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    .Select(item => item.GetGenericArguments()[0])
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Binds a type name only to a product type (from this assembly or one built on it), or to
        /// a system value or collection type whose type arguments are allowed too.
        /// </summary>
        private sealed class KnownTypesBinder : DefaultSerializationBinder
        {
            private static readonly string CommonAssembly = typeof(SerializerSettings).Assembly.GetName().Name;

            private static readonly System.Collections.Concurrent.ConcurrentDictionary<Assembly, bool> ProductAssemblies =
                new System.Collections.Concurrent.ConcurrentDictionary<Assembly, bool>();

            private static readonly HashSet<string> SystemAssemblies = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "mscorlib", "System", "System.Core"
            };

            private static readonly HashSet<string> SystemNamespaces = new HashSet<string>(StringComparer.Ordinal)
            {
                "System", "System.Collections", "System.Collections.Generic", "System.Collections.ObjectModel"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException($"Type {typeName} is not allowed in a type name.");

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());

                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);

                if (ProductAssemblies.GetOrAdd(type.Assembly, IsProductAssembly))
                    return true;

                return SystemAssemblies.Contains(type.Assembly.GetName().Name)
                       && SystemNamespaces.Contains(type.Namespace ?? string.Empty)
                       && !typeof(Delegate).IsAssignableFrom(type)
                       && !typeof(Type).IsAssignableFrom(type);
            }

            private static bool IsProductAssembly(Assembly assembly)
            {
                return assembly == typeof(SerializerSettings).Assembly
                       || assembly.GetReferencedAssemblies().Any(reference => reference.Name == CommonAssembly);
            }
        }
    }
}
