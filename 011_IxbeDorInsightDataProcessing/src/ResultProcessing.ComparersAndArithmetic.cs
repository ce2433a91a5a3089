/*
 * Builds a map from field key to metadata type, orders result rows by one or more sort
 * definitions, and does small typed arithmetic on boxed values. The field map comes either from
 * one object or from all the query's series, looked up in the project's metrics, records or
 * translation tables. The three comparers share one rule: a null row sorts before any non-null
 * row, and when a sort uses translations, translated values are compared first and raw values only
 * break ties. The arithmetic helpers convert operands with one shared culture and allow null
 * operands only for certain kinds. A small holder keeps the indexes, rows and null rows of a time
 * drill-down together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Tools working with raw data.
    /// </summary>
    public static partial class ResultProcessing
    {
        /// <summary>
        /// Resolves metadata types for a translation table reference, a series (seen together with
        /// its drill-downs) and a single drill-down.
        /// </summary>
        public interface IFieldMetadataAccessor
        {
            MetadataType GetTranslationTableMetadataType(ObjectReference? translation);

            MetadataType GetSeriesMetadataType(QuerySeries series, ICollection<QueryDrillDown> drillDowns);
            MetadataType GetDrillDownMetadataType(QueryDrillDown drillDown);
        }

        private sealed partial class FieldMetadataAccessor : IFieldMetadataAccessor
        {
            /// <summary>
            /// Result is keyed by field key and holds each field's metadata type, read from the
            /// single object when one is set and otherwise from every series source.
            /// </summary>
            private Dictionary<string, MetadataType> GetFieldsMetadata()
            {
                // A set ObjectId takes precedence, and the series list is not consulted at all in
                // that case.
                if (Parameters.ObjectId.HasValue)
                {
                    return GetFieldsByTypeAndId(Parameters.ObjectId.Value).ToDictionary(i => i.Key, i => i.Type);
                }

                // Null series are skipped. Grouping by key keeps the type of the first field seen,
                // so a key shared by several series does not make ToDictionary throw. For example,
                // two series over sources that both have a "Region" field give one entry, typed
                // from the first series.
                return (from series in Parameters.Serieses
                        where series != null
                        from field in GetFieldsByTypeAndId(series.Source.ObjectId)
                        let key = field.Kind != DimensionPurpose.Time ? field.Key : GetSeriesName(series)
                        group field by key
                        into g
                        select Pair.Create(g.Key, g.First().Type)).ToDictionary();
            }

            /// <summary>
            /// Gives an empty collection when there is no project. Otherwise it dispatches on the
            /// object type to the matching project collection, and any other object type throws
            /// ArgumentException.
            /// </summary>
            private DimensionMetadataCollection GetFieldsByTypeAndId(ObjectId objectId)
            {
                if (Project == null)
                {
                    return DimensionMetadataCollection.Empty;
                }

                return objectId.ObjectType switch
                {
                    ObjectType.Metric => Project.Metrics[objectId].Fields(),
                    ObjectType.Record => Project.Records[objectId].Fields(),
                    ObjectType.TranslationTable => Project.TranslationTables[objectId].Fields(),
                    _ => throw new ArgumentException("The object type is not supported", "objectType")
                };
            }
        }

        /// <summary>
        /// Orders rows by a single sort definition that is required at construction; a null sorting
        /// throws ArgumentNullException.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class FieldComparer : IComparer<ResultRow>
        {
            private FieldSorting FieldSorting { get; set; }
            public FieldComparer(FieldSorting sorting)
            {
                if (sorting == null)
                {
                    throw new ArgumentNullException("sorting");
                }
                FieldSorting = sorting;
            }

            public int Compare(ResultRow x, ResultRow y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                    else
                    {
                        // Translations decide the order first. Only rows whose translations
                        // compare equal fall through to the raw value comparison below.
                        if (FieldSorting.UseTranslation)
                        {
                            object translation1 = FieldSorting.GetTranslation(x);
                            object translation2 = FieldSorting.GetTranslation(y);
                            int compare = FieldSorting.TranslationComparer.Compare(translation1, translation2);
                            if (compare != 0)
                            {
                                return compare;
                            }
                        }

                        object value1 = FieldSorting.GetValue(x);
                        object value2 = FieldSorting.GetValue(y);
                        return FieldSorting.ValueComparer.Compare(value1, value2);
                    }
                }
            }
        }

        /// <summary>
        /// Orders rows by a list of sort definitions, applied in list order. The first one that
        /// tells the rows apart decides the result.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class RowComparer : IComparer<ResultRow>
        {
            public RowComparer(IList<FieldSorting> sortings)
            {
                if (sortings == null)
                {
                    throw new ArgumentNullException("sortings");
                }
                // The list is copied, so later changes to the caller's list do not change the
                // ordering of this comparer.
                FieldSortings = new List<FieldSorting>(sortings);
            }

            private IList<FieldSorting> FieldSortings { get; set; }

            public int Compare(ResultRow x, ResultRow y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                    else
                    {
                        // Sort definitions act as tie-breakers in order. With sortings [Country,
                        // City], rows (US, NY) and (US, LA) tie on Country and are then ordered by
                        // City. When every sorting ties, or the list is empty, the result is 0.
                        for (int count = FieldSortings.Count, i = 0; i < count; i++)
                        {
                            FieldSorting sorting = FieldSortings[i];
                            if (sorting.UseTranslation)
                            {
                                object translation1 = sorting.GetTranslation(x);
                                object translation2 = sorting.GetTranslation(y);
                                int compareT = sorting.TranslationComparer.Compare(translation1, translation2);
                                if (compareT != 0)
                                {
                                    return compareT;
                                }
                            }

                            object value1 = sorting.GetValue(x);
                            object value2 = sorting.GetValue(y);
                            int compare = sorting.ValueComparer.Compare(value1, value2);
                            if (compare != 0)
                            {
                                return compare;
                            }
                        }
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same multi-key ordering as RowComparer, but it reads translations and values straight
        /// from the rows' Values at each sorting's Index instead of calling GetTranslation and
        /// GetValue.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class SeriesesComparer : IComparer<ResultRow>
        {
            public SeriesesComparer(IList<FieldSorting> sortings)
            {
                if (sortings == null)
                {
                    throw new ArgumentNullException("sortings");
                }
                FieldSortings = new List<FieldSorting>(sortings);
            }

            private IList<FieldSorting> FieldSortings { get; set; }

            public int Compare(ResultRow x, ResultRow y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }

                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                for (int count = FieldSortings.Count, i = 0; i < count; i++)
                {
                    FieldSorting sorting = FieldSortings[i];
                    if (sorting.UseTranslation)
                    {
                        // Index must be a valid position in the Values of both rows being
                        // compared.
                        object translation1 = x.Values[sorting.Index].Translation;
                        object translation2 = y.Values[sorting.Index].Translation;

                        int compareT = sorting.TranslationComparer.Compare(translation1, translation2);
                        if (compareT != 0)
                        {
                            return compareT;
                        }
                    }

                    object value1 = x.Values[sorting.Index].Value;
                    object value2 = y.Values[sorting.Index].Value;
                    int compare = sorting.ValueComparer.Compare(value1, value2);
                    if (compare != 0)
                    {
                        return compare;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Typed helpers over boxed values. The operation chosen depends on the MetadataType kind,
        /// and every conversion uses the shared Format culture.
        /// </summary>
        private static class Arithmetic
        {
            /// <summary>
            /// Gives the neutral starting value for a kind: an empty string for both text kinds, 0,
            /// 0.0, false, Guid.Empty, or an empty byte array. DateTime gets
            /// DateTimeInterval.InfinityFrom, and any other kind throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public static object Zero(MetadataType type)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                switch (type.Kind)
                {
                    case ETypeKind.Text:
                    case ETypeKind.TextChar:
                        return string.Empty;

                    case ETypeKind.Int:
                        return 0;

                    case ETypeKind.Float:
                        return 0.0;

                    case ETypeKind.Bool:
                        return false;

                    case ETypeKind.DateTime:
                        return DateTimeInterval.InfinityFrom;

                    case ETypeKind.Guid:
                        return Guid.Empty;

                    case ETypeKind.Binary:
                        // A new array is made on each call, so callers never share one instance.
                        return new byte[0];

                    default:
                        throw new ArgumentOutOfRangeException("type.Kind", type.Kind, "Can't define zero value for specified type");
                }
            }

            /// <summary>
            /// Null is returned only for nullable types and throws otherwise. A non-null value is
            /// converted with Convert.ChangeType to the runtime type of the kind, so a value that
            /// cannot be converted makes ChangeType throw.
            /// </summary>
            public static object Typed(object value, MetadataType type)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                if (!type.IsNullable && value == null)
                {
                    throw new ArgumentException(String.Format("Value is null forr not nullable type {0}.", type));
                }
                if (value == null)
                {
                    return null;
                }
                Type t = type.Kind.GetRuntimeType(false);
                return Convert.ChangeType(value, t, Format);
            }

            /// <summary>
            /// Both operands are converted to Int32 or Double by kind before subtracting, and any
            /// other kind throws ArgumentException. The null check runs first, so a permitted null
            /// operand returns null before any conversion.
            /// </summary>
            public static object Substract(object first, object second, MetadataType type)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                if (CheckArgumentsForNull(first, second, type, "substraction"))
                {
                    return null;
                }
                switch (type.Kind)
                {
                    case ETypeKind.Int:
                        // For example, operands "10" and 3 of Int kind convert to 10 and 3 and
                        // give 7 as a boxed int.
                        return Convert.ToInt32(first, Format) - Convert.ToInt32(second, Format);

                    case ETypeKind.Float:
                        return Convert.ToDouble(first, Format) - Convert.ToDouble(second, Format);
                    default:
                        throw new ArgumentException(
                            String.Format("Type {0} is not support subtraction", type));
                }
            }

            /// <summary>
            /// Works like Substract but adds. For example, Float operands 1.5 and 2 convert to
            /// doubles and give 3.5.
            /// </summary>
            public static object Sum(object first, object second, MetadataType type)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                if (CheckArgumentsForNull(first, second, type, "sum"))
                {
                    return null;
                }
                switch (type.Kind)
                {
                    case ETypeKind.Int:
                        return Convert.ToInt32(first, Format) + Convert.ToInt32(second, Format);

                    case ETypeKind.Float:
                        return Convert.ToDouble(first, Format) + Convert.ToDouble(second, Format);
                    default:
                        throw new ArgumentException(
                            String.Format("Type {0} is not support subtraction", type));
                }
            }

            /// <summary>
            /// Returns false when both operands are present. With a null operand it returns true
            /// (the caller then gives null) for a nullable Int kind or any Float kind, since the
            /// condition reads as (nullable and Int) or Float. For every other case with a null
            /// operand it throws ArgumentException.
            /// </summary>
            private static bool CheckArgumentsForNull(object first, object second, MetadataType type, string operation)
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }
                if (first == null || second == null)
                {
                    if ((type.IsNullable && type.Kind == ETypeKind.Int) || type.Kind == ETypeKind.Float)
                    {
                        return true;
                    }
                    throw new ArgumentException(
                        String.Format("One of the arguments of {0} is null for not nullable type", operation));
                }
                return false;
            }

            /// <summary>
            /// Shared by all conversions, so string operands are parsed the same way whatever the
            /// thread's current culture is.
            /// </summary>
            private static readonly CultureInfo Format = Constants.DefaultCulture;
        }

        /// <summary>
        /// Bundles the ordered index map keyed by DrillDownKey with the rows and null rows of a
        /// time drill-down. The constructor rejects nulls and keeps the given collections by
        /// reference without copying them.
        /// </summary>
        private sealed class TimeDrillDownValues
        {
            public TimeDrillDownValues(IOrderedDictionary<DrillDownKey, int> indexes, IList<ItemCollection<ResultDrillDown>> rows, IList<ItemCollection<ResultDrillDown>> nullRows)
            {
                if (indexes == null) { throw new ArgumentNullException("indexes"); }
                if (rows == null) { throw new ArgumentNullException("rows"); }
                if (nullRows == null) { throw new ArgumentNullException("nullRows"); }

                Indexes = indexes;
                Rows = rows;
                NullRows = nullRows;
            }

            public IOrderedDictionary<DrillDownKey, int> Indexes { get; }
            public IList<ItemCollection<ResultDrillDown>> Rows { get; }
            public IList<ItemCollection<ResultDrillDown>> NullRows { get; }
        }
    }
}
