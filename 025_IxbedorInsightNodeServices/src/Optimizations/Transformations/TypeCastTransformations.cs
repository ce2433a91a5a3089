/*
 * Builds a static, read-only registry of value transformations keyed by source kind, target
 * TypeCode and a nullable flag, and hands them out by lookup. The static constructor lists the
 * String, Float and Int conversions, then UpdateTransformations adds an Object-kind entry for each
 * String entry that reuses the same transformation object. Callers use Get for the untyped
 * interface or the generic Get to cast it to a typed one. Entries are shared, so one
 * transformation instance serves every caller of its key.
 */
using Ixbedor.Insight.Node.Services.Optimizations.Transformations;
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal static class TypeCastTransformations
    {
        /// <summary>
        /// Runs once before the class is first used; if it throws, the type stays unusable for the
        /// rest of the application domain.
        /// </summary>
        static TypeCastTransformations()
        {
            // This table has 48 entries: ten target types in both nullable forms for String, nine
            // for Float (no Double), and five for Int (Boolean through UInt16). After
            // UpdateTransformations the registry holds 68, because the 20 String entries each gain
            // an Object twin. Adding a String entry here adds its Object twin automatically;
            // adding any other kind or type needs one line for each nullable form.
            TypeCastTransformations.Values = TypeCastTransformations.UpdateTransformations(new Dictionary<Tuple<ETypeKind, TypeCode, Boolean>, IValueTransformation>()
            {
                {Tuple.Create(ETypeKind.String, TypeCode.Boolean, true), new StringToNullableBooleanTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Boolean, false), new StringToBooleanTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Byte, true), new StringToNullableByteTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Byte, false), new StringToByteTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.SByte, true), new StringToNullableSByteTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.SByte, false), new StringToSByteTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Int16, true), new StringToNullableInt16Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Int16, false), new StringToInt16Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.UInt16, true), new StringToNullableUInt16Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.UInt16, false), new StringToUInt16Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Int32, true), new StringToNullableInt32Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Int32, false), new StringToInt32Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.UInt32, true), new StringToNullableUInt32Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.UInt32, false), new StringToUInt32Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Int64, true), new StringToNullableInt64Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Int64, false), new StringToInt64Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.UInt64, true), new StringToNullableUInt64Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.UInt64, false), new StringToUInt64Transformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Double, true), new StringToNullableDoubleTransformation()},
                {Tuple.Create(ETypeKind.String, TypeCode.Double, false), new StringToDoubleTransformation()},

                {Tuple.Create(ETypeKind.Float, TypeCode.Boolean, true), new FloatToNullableBooleanTransformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Boolean, false), new FloatToBooleanTransformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Byte, true), new FloatToNullableByteTransformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Byte, false), new FloatToByteTransformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.SByte, true), new FloatToNullableSByteTransformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.SByte, false), new FloatToSByteTransformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Int16, true), new FloatToNullableInt16Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Int16, false), new FloatToInt16Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.UInt16, true), new FloatToNullableUInt16Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.UInt16, false), new FloatToUInt16Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Int32, true), new FloatToNullableInt32Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Int32, false), new FloatToInt32Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.UInt32, true), new FloatToNullableUInt32Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.UInt32, false), new FloatToUInt32Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Int64, true), new FloatToNullableInt64Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.Int64, false), new FloatToInt64Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.UInt64, true), new FloatToNullableUInt64Transformation()},
                {Tuple.Create(ETypeKind.Float, TypeCode.UInt64, false), new FloatToUInt64Transformation()},

                {Tuple.Create(ETypeKind.Int, TypeCode.Boolean, true), new IntToNullableBooleanTransformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.Boolean, false), new IntToBooleanTransformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.Byte, true), new IntToNullableByteTransformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.Byte, false), new IntToByteTransformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.SByte, true), new IntToNullableSByteTransformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.SByte, false), new IntToSByteTransformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.Int16, true), new IntToNullableInt16Transformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.Int16, false), new IntToInt16Transformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.UInt16, true), new IntToNullableUInt16Transformation()},
                {Tuple.Create(ETypeKind.Int, TypeCode.UInt16, false), new IntToUInt16Transformation()},
            });
        }

        /// <summary>
        /// Assigned only by the static constructor; the private setter keeps the registry from
        /// being replaced afterwards.
        /// </summary>
        private static IReadOnlyDictionary<Tuple<ETypeKind, TypeCode, Boolean>, IValueTransformation> Values
        {
            get; set;
        }

        /// <summary>
        /// Tuple keys compare by component values, so a newly created key finds the stored entry.
        /// There is no fallback: a combination absent from the table, such as Int with Int32 or
        /// Float with Double, has no entry for the indexer to return.
        /// </summary>
        public static IValueTransformation Get(ETypeKind typeKind, TypeCode typeCode, Boolean nullable)
        {
            var key = Tuple.Create(typeKind, typeCode, nullable);
            return TypeCastTransformations.Values[key];
        }

        /// <summary>
        /// Resolves through the untyped Get and then casts; if the stored transformation does not
        /// implement the requested generic interface, for example because the type arguments are
        /// wrong, the cast throws InvalidCastException.
        /// </summary>
        public static IValueTransformation<TOutput, TInput> Get<TOutput, TInput>(ETypeKind typeKind, TypeCode typeCode, Boolean nullable)
        {
            return (IValueTransformation<TOutput, TInput>)TypeCastTransformations.Get(typeKind, typeCode, nullable);
        }

        /// <summary>
        /// Returns the source entries plus, for each String-kind key, an Object-kind key with the
        /// same TypeCode and nullable flag that points at the same transformation.
        /// </summary>
        private static IReadOnlyDictionary<Tuple<ETypeKind, TypeCode, Boolean>, IValueTransformation> UpdateTransformations(IReadOnlyDictionary<Tuple<ETypeKind, TypeCode, Boolean>, IValueTransformation> source)
        {
            // This is reached from the static constructor, so a throw here would surface as a type
            // initialization failure.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Example: (String, Int32, true) yields (Object, Int32, true), mapped to the
            // StringToNullableInt32Transformation stored under the original key. The query is
            // deferred and runs when the concatenation below is enumerated, reading source by key
            // for each String entry.
            var values = source.Keys.Where((item) => { return item.Item1 == ETypeKind.String; }).Select((item) => { return new { item, key = Tuple.Create(ETypeKind.Object, item.Item2, item.Item3) }; }).Select((b) => { return new { pair = b, value = source[b.item] }; }).Select((b) => { return Pair.Create(b.pair.key, b.value); });
            // The source table holds no Object-kind keys, so the appended keys do not collide with
            // existing ones.
            return source.Concat(values).ToDictionary().AsReadOnly();
        }
    }
}
