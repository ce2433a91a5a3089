/*
 * Deep-copies an object graph by writing it with a DataContractSerializer into a memory stream and
 * reading it back. Every public entry funnels into DeepCloneUntyped, which builds the serializer
 * for the value's runtime type. Null input throws, except through DeepCloneOrNull, which returns
 * null first.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    public static class CloneUtils
    {
        /// <summary>
        /// Clones through a DataContractSerializer round trip, so only data-contract-serializable
        /// members survive. Callers use it as an extension too (x.DeepClone()).
        /// </summary>
        public static T DeepClone<T>(this T value)
        {
            // Calls the params overload with an empty list of extra known types.
            return DeepClone(value, new Type[0]);
        }

        public static T DeepClone<T>(T value, params Type[] knownTypes)
        {
            var clone = DeepCloneUntyped(value, knownTypes);
            return (T)clone;
        }

        public static T DeepCloneOrNull<T>(T value, params Type[] knownTypes)
            where T : class
        {
            if (value == null)
            {
                return null;
            }

            return DeepClone(value, knownTypes);
        }

        private static object DeepCloneUntyped(object value, params Type[] knownTypes)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var valueType = value.GetType();

            // Using value.GetType() rather than T means a value held as a base type still clones
            // as its derived type; knownTypes matter only for members whose runtime types differ
            // from their declared types.
            var serializer = new DataContractSerializer(valueType, knownTypes ?? Enumerable.Empty<Type>());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // ReadObject reads from the current position, which after WriteObject sits at the
                // end, so the stream must be rewound first.
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                return serializer.ReadObject(stream);
            }
        }
    }
}
