/*
 * Builds a per-field value transformation from a transform definition and the field's metadata
 * type, then applies it either to single values or to a whole sequence. Create picks one of two
 * shapes: an aggregation, taken from one shared factory and keyed by aggregation kind and a
 * dimension that carries the field type, or a scalar converter chosen first by field kind and then
 * by transform name. The two private constructors each set exactly one of Aggregation or
 * TransformFunc, so an instance is one shape or the other. Get(object) applies the converter or
 * passes the value through, and Get(IEnumerable) aggregates or returns the first value. An
 * unsupported name or type combination fails with ArgumentException inside Create, before any
 * value is processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Applies a transformation function or an aggregation to field values.
    /// </summary>
    public sealed class ValueTransformation
    {
        #region Public API

        /// <summary>
        /// Gets optional information: true if this transform is an aggregation;
        /// false otherwise
        /// </summary>
        public bool IsAggregation { get { return this.Aggregation != null; } }

        /// <summary>
        /// Set only by the aggregation constructor; when it is null, IsAggregation is false and
        /// Get(IEnumerable) returns the first value.
        /// </summary>
        private IAggregation<object> Aggregation { get; set; }

        /// <summary>
        /// Set only by the converter constructor; it is null for aggregation instances, so
        /// Get(object) on an aggregation returns its input unchanged.
        /// </summary>
        private Func<object, object> TransformFunc { get; set; }

        public static ValueTransformation Create(TransformFunction transform, MetadataType fieldType)
        {
            if (transform == null)
            {
                throw new ArgumentNullException("transform");
            }
            if (transform.IsAggregation)
            {
                // The kind comes from the SQL function first; the name switch below is only a
                // fallback when no kind can be derived from it.
                var kind = transform.SqlFunction.GetAggregationKind();
                if (kind == null)
                {
                    // For example, a transform named "LAST" whose SqlFunction yields no kind maps
                    // to AggregationKind.Last, and any other unmapped name throws.
                    switch (transform.Name)
                    {
                        case "FIRST": kind = AggregationKind.First; break;
                        case "LAST": kind = AggregationKind.Last; break;
                        case SPREAD: kind = AggregationKind.Spread; break;
                        default: throw new ArgumentException(string.Format("Unsupported transformation: {0}", transform.Name), "transform");
                    }
                }

                // This dimension exists only to carry fieldType, which BuildSelector reads to cast
                // each incoming object to the field's runtime type.
                var dimension = new DimensionMetadata("Transformation", "Transformation", null, fieldType);
                // kind.Value is non-null here because the fallback switch either assigns it or
                // throws.
                var key = new AggregationKey(kind.Value, dimension, null, null, 0);
                return new ValueTransformation(AggregationFactory.GetAggregation(key));
            }
            else
            {
                Func<object, object> converter;
                // The field kind selects the converter family and the name selects within it, so
                // the same name can act differently: "CEIL" on a Float field applies Math.Ceiling,
                // while on an Int field it returns the value unchanged.
                switch (fieldType.Kind)
                {
                    case ETypeKind.DateTime:
                        converter = DateTimeTransformations(transform.Name);
                        break;
                    case ETypeKind.Bool:
                        converter = BooleanTransformations(transform.Name);
                        break;
                    case ETypeKind.Float:
                        converter = FloatTransformations(transform.Name);
                        break;
                    case ETypeKind.Int:
                        converter = IntTransformations(transform.Name);
                        break;
                    case ETypeKind.String:
                    case ETypeKind.Text:
                        converter = StringTransformations(transform.Name);
                        break;
                    default:
                        // Kinds not listed here are rejected before the transform name is
                        // examined.
                        throw new ArgumentException(string.Format("Transformation is unsupported for type {0}", fieldType));
                }
                return new ValueTransformation(converter);
            }
        }

        /// <summary>
        /// Transforms given value into a value considering the transformation
        /// that has been defined for it. This method is to be used when this
        /// instance does not represent an aggregation function.
        /// </summary>
        public object Get(object value)
        {
            // Null only on aggregation instances, whose values are returned as they are.
            if (this.TransformFunc == null)
            {
                return value;
            }
            return this.TransformFunc(value);
        }

        /// <summary>
        /// Aggregates all the given values based on the aggregation
        /// function supplied through the constructor. Note that, this
        /// method should be used only if the transform is set with
        /// an aggregation function. Otherwise, the first value is returned.
        /// If the provided list is null, then the method throws an exception.
        /// </summary>
        /// <param name="values">Collection of values that are
        /// going to be aggregated with an aggregation function. Can not
        /// be null</param>
        public object Get(IEnumerable<object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // An empty sequence gives null here, because FirstOrDefault on object yields null.
            if (this.Aggregation == null)
            {
                // There are no aggregation to be performed, but you are asking for one.
                // return the first value
                return values.FirstOrDefault();
            }
            // An aggregator is requested on every call, and values are added in enumeration order
            // before its result's Value is returned.
            IAggregator<object> aggregator = this.Aggregation.GetAggregator();
            foreach (var v in values)
            {
                aggregator.Add(v);
            }

            return aggregator.GetResult().Value;
        }

        #endregion

        #region Constructor, Cache

        /// <summary>
        /// Both constructors reject null, which keeps the one-shape-per-instance rule that
        /// IsAggregation and both Get overloads rely on.
        /// </summary>
        private ValueTransformation(IAggregation<object> aggregation)
        {
            if (aggregation == null)
            {
                throw new ArgumentNullException("aggregation");
            }
            this.Aggregation = aggregation;
        }

        private ValueTransformation(Func<object, object> transformFunc)
        {
            if (transformFunc == null)
            {
                throw new ArgumentNullException("transformFunc");
            }
            this.TransformFunc = transformFunc;
        }

        /// <summary>
        /// A single static factory serves every ValueTransformation that Create builds.
        /// </summary>
        private static readonly TransformationAggregationFactory AggregationFactory = new TransformationAggregationFactory();

        private sealed class TransformationAggregationFactory : AggregationFactory<object>
        {
            /// <summary>
            /// The base factory receives a null LogWriter.
            /// </summary>
            public TransformationAggregationFactory()
                : base((LogWriter)null)
            {
            }

            /// <summary>
            /// The selector is a one-parameter lambda from object to the dimension's runtime type,
            /// reading the type from the dimension built in Create. Values handed to the
            /// aggregation are therefore expected to be boxed as that type.
            /// </summary>
            protected override System.Linq.Expressions.LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension)
            {
                var arrayParameter = System.Linq.Expressions.Expression.Parameter(typeof(object));

                return System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.Convert(
                        arrayParameter,
                        ((MetadataItem<string>)dimension).Type.GetRuntimeType()),
                        arrayParameter);
            }
        }

        #endregion

        #region Transformations for Data Types

        /// <summary>
        /// Names are matched by exact, case-sensitive switch comparison, and the multi-word names
        /// use spaces, not underscores.
        /// </summary>
        private const string SPREAD = "SPREAD";
        private const string ABS = "ABS";
        private const string CEIL = "CEIL";
        private const string FLOOR = "FLOOR";
        private const string LENGTH = "LENGTH";
        private const string LOWER = "LOWER";
        private const string UPPER = "UPPER";
        private const string RTRIM = "RTRIM";
        private const string TO_DATE = "TO DATE";
        private const string DAY_TO_CHAR = "DAY TO CHAR";
        private const string MONTH_TO_CHAR = "MONTH TO CHAR";

        private const string GET_YEAR = "GET YEAR";
        private const string GET_MONTH = "GET MONTH";
        private const string GET_DAY = "GET DAY";
        private const string GET_HOUR = "GET HOUR";
        private const string GET_MINUTE = "GET MINUTE";
        private const string GET_WEEKDAY = "GET WEEKDAY";
        private const string GET_SECONDS = "GET SECONDS";

        private const string SQRT = "SQRT";

        private const string TO_INT = "TO INT";
        private const string TO_DECIMAL = "TO DECIMAL";

        /// <summary>
        /// UPPER, LOWER, RTRIM and LENGTH map null to null and cast anything else to string. For
        /// example, RTRIM turns "  ab  " into "  ab" and LENGTH gives a boxed 2 for "ab". The TO_*
        /// cases hand the value to ValueConverter.ConvertValueOrDefault with the target kind.
        /// </summary>
        private static Func<object, object> StringTransformations(string name)
        {
            switch (name)
            {
                case UPPER: return item => item == null ? null : ((string)item).ToUpper();
                case LOWER: return item => item == null ? null : ((string)item).ToLower();
                case RTRIM: return item => item == null ? null : ((string)item).TrimEnd();
                case LENGTH: return item => item == null ? null : (object)((string)item).Length;
                case TO_INT: return item => ValueConverter.ConvertValueOrDefault(item, ETypeKind.Int);
                case TO_DECIMAL: return item => ValueConverter.ConvertValueOrDefault(item, ETypeKind.Float);
                case TO_DATE: return item => ValueConverter.ConvertValueOrDefault(item, ETypeKind.DateTime);
                default:
                    throw TransformUnsupported(name, "name", ETypeKind.String);
            }
        }

        private static Func<object, object> DateTimeTransformations(string name)
        {
            switch (name)
            {
                case GET_WEEKDAY:
                case DAY_TO_CHAR:
                    // Both names yield the DayOfWeek enum name, such as "Monday", not a number.
                    return item => item == null ? null : ((DateTime)item).DayOfWeek.ToString();
                // The month name comes from Constants.DefaultCulture, using the 1-based Month, so
                // month 3 gives that culture's name for March.
                case MONTH_TO_CHAR: return item => item == null ? null : Constants.DefaultCulture.DateTimeFormat.GetMonthName(((DateTime)item).Month);
                // Each extractor maps null to null and otherwise boxes an int component of the
                // DateTime, for example 14 for GET HOUR at 14:05.
                case GET_SECONDS: return item => item == null ? null : (object)((DateTime)item).Second;
                case GET_MINUTE: return item => item == null ? null : (object)((DateTime)item).Minute;
                case GET_HOUR: return item => item == null ? null : (object)((DateTime)item).Hour;
                case GET_DAY: return item => item == null ? null : (object)((DateTime)item).Day;
                case GET_MONTH: return item => item == null ? null : (object)((DateTime)item).Month;
                case GET_YEAR: return item => item == null ? null : (object)((DateTime)item).Year;
                default:
                    throw TransformUnsupported(name, "name", ETypeKind.DateTime);
            }
        }

        private static Func<object, object> IntTransformations(string name)
        {
            switch (name)
            {
                // The value is unboxed as int?, so -5 gives 5 and null stays null; Math.Abs throws
                // OverflowException for int.MinValue.
                case ABS: return item => ((int?)item).HasValue ? Math.Abs(((int?)item).Value) : ((int?)null);
                case CEIL:
                case FLOOR:
                // For integer input, ceiling, floor and integer conversion are all the identity.
                case TO_INT: return item => item;
                // The value is widened to double? (7 becomes 7.0), and null is kept.
                case TO_DECIMAL: return item => ((int?)item).HasValue ? new double?(((int?)item).GetValueOrDefault()) : ((double?)null);
                // The value is widened to double? before FloatConvert, which unboxes as double?; 9
                // gives 3.0.
                case SQRT: return item => FloatConvert(((int?)item).HasValue ? new double?(((int?)item).GetValueOrDefault()) : ((double?)null), Math.Sqrt);
                default:
                    throw TransformUnsupported(name, "name", ETypeKind.Int);
            }
        }

        /// <summary>
        /// The exception is returned rather than thrown, so each switch's default can write "throw
        /// TransformUnsupported(...)" and still satisfy the compiler's return-path rules.
        /// </summary>
        private static ArgumentException TransformUnsupported(string functionName, string paramName, ETypeKind kind)
        {
            return new ArgumentException(string.Format("Transformation {0} is unsupported for type {1}", functionName, kind), paramName);
        }

        /// <summary>
        /// Only integer and decimal conversion are accepted for booleans, delegated to
        /// ValueConverter; every other name falls through to the throw.
        /// </summary>
        private static Func<object, object> BooleanTransformations(string name)
        {
            switch (name)
            {
                case TO_INT:
                    return item => ValueConverter.ConvertValueOrDefault(item, ETypeKind.Int);
                case TO_DECIMAL:
                    return item => ValueConverter.ConvertValueOrDefault(item, ETypeKind.Float);
            }

            throw new ArgumentException(string.Format("Transformation {0} is unsupported for type {1}", name, ETypeKind.Bool));
        }

        /// <summary>
        /// The value is unboxed as double?, so null maps to null and, for example, 2.5 with
        /// Math.Floor gives 2.0; non-double input must be converted to double first.
        /// </summary>
        private static object FloatConvert(object value, Func<double, double> converter)
        {
            return value != null
                ? new double?(converter(((double?)value).Value))
                : ((double?)null);
        }

        private static Func<object, object> FloatTransformations(string name)
        {
            switch (name)
            {
                case ABS: return item => FloatConvert(item, Math.Abs);
                case CEIL: return item => FloatConvert(item, Math.Ceiling);
                case FLOOR: return item => FloatConvert(item, Math.Floor);
                case TO_DECIMAL: return item => item;
                // The cast truncates toward zero, so 3.7 gives 3 and -3.7 gives -3, while null
                // stays null.
                case TO_INT: return item => ((double?)item).HasValue ? new int?((int)((double?)item).GetValueOrDefault()) : ((int?)null);
                case SQRT: return item => FloatConvert(item, Math.Sqrt);
            }
            // Reached for any name without a case above, such as LENGTH on a Float field.
            throw new ArgumentException(string.Format("Transformation {0} is unsupported for type {1}", name, ETypeKind.Float));
        }
        #endregion
    }
}
