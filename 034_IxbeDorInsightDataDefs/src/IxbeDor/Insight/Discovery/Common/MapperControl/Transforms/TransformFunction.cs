/*
 * Defines the catalog of field transforms. Each transform pairs a display Name with an SQL
 * function name and states which field types it accepts and what type it yields. The static
 * constructor creates every instance once and stores them in a read-only collection keyed by Name,
 * which Functions exposes. Subclasses differ mainly in CanTransformField and in the fixed result
 * type they pass to the base constructor. GetValueType returns that fixed type when there is one
 * and otherwise keeps the input field's type. IsAggregation separates summarising functions such
 * as SUM, COUNT and FIRST from per-value ones such as ABS or UPPER.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.Records;

namespace IxbeDor.Insight.Discovery.Common.MapperControl.Transforms
{
    public abstract class TransformFunction
    {
        /// <summary>
        /// Assigned only in the static constructor. Items are keyed by their Name through
        /// TransformFunctionCollection.GetKeyForItem.
        /// </summary>
        private static readonly ReadOnlyKeyedItemCollection<string, TransformFunction> _functions;

        private readonly bool _isAggregation = false;

        /// <summary>
        /// A null typeKind means the result type follows the input field. A value fixes the result
        /// type whatever the input is.
        /// </summary>
        protected TransformFunction(bool isAggregationFunction = false, ETypeKind? typeKind = null)
        {
            _isAggregation = isAggregationFunction;
            TypeKind = typeKind;
        }

        public abstract string Name { get; }

        /// <summary>
        /// FIRST and LAST provide no SQL function name and return an empty string here.
        /// </summary>
        public abstract string SqlFunction { get; }

        public bool IsAggregation
        {
            get { return _isAggregation; }
        }

        /// <summary>
        /// Defines whether to set entire transform function in group or put its agruments in groups instead
        /// </summary>
        public bool StartGroup { get; set; }

        /// <summary>
        /// Set only by the constructor. It is null for transforms whose output type equals their
        /// input type.
        /// </summary>
        public ETypeKind? TypeKind { get; private set; }

        public static ReadOnlyKeyedItemCollection<string, TransformFunction> Functions
        {
            get { return _functions; }
        }

        public abstract bool CanTransformField(ETypeKind type);

        /// <summary>
        /// Examples: SUM has no TypeKind, so an Int field yields Int. STDEV is fixed to Float, so
        /// an Int field yields Float. LENGTH always yields Int.
        /// </summary>
        public virtual ETypeKind GetValueType(DataDefs.Records.TypeDefinition.Element field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            ETypeKind? typeKind = TypeKind;
            // The null check has already passed, so GetValueOrDefault simply unwraps the fixed
            // type.
            return typeKind != null ? typeKind.GetValueOrDefault() : field.ValueType;
        }

        /// <summary>
        /// Names use spaces while SQL names use underscores or differ outright, for example "GET
        /// WEEKDAY" maps to "WEEKDAY" and "GET SECONDS" to "SECONDS_DATEPART". The first nine
        /// entries are aggregations, through the true flag or the subclass base(true) calls. The
        /// rest are per-value transforms. ABS is the only entry here that sets StartGroup.
        /// </summary>
        static TransformFunction()
        {
            var functions = new TransformFunctionCollection
            {
                new NumberSqlTransformFunction("SUM", "SUM", true),
                new NumberSqlTransformFunction("AVG", "AVG", true),
                new NumberSqlTransformFunction("STDEV", "STDEV", true, ETypeKind.Float),
                new CountTransformFunction(),
                new FirstTransformFunction(),
                new LastTransformFunction(),
                new UniqueCountTransformFunction(),
                new MinMaxSqlTransformFunction("MIN", "MIN"),
                new MinMaxSqlTransformFunction("MAX", "MAX"),
                
                new NumberSqlTransformFunction("ABS", "ABS", false) {StartGroup = true},
                new NumberSqlTransformFunction("CEIL", "CEIL"),
                new NumberSqlTransformFunction("FLOOR", "FLOOR"),
                
                new FromStringSqlTransformFunction("LENGTH", "LENGTH", ETypeKind.Int),
                new FromStringSqlTransformFunction("LOWER", "LOWER", ETypeKind.String),
                new FromStringSqlTransformFunction("UPPER", "UPPER", ETypeKind.String),
                new FromStringSqlTransformFunction("RTRIM", "RTRIM", ETypeKind.String),
                new FromStringSqlTransformFunction("LTRIM", "LTRIM", ETypeKind.String),
                
                new ToDateTransformFunction(),
                
                new DateToCharTransformFunction("DAY TO CHAR", "DAY_TO_CHAR"),
                new DateToCharTransformFunction("MONTH TO CHAR", "MONTH_TO_CHAR"),
                
                new GetDatePartTransformFunction("GET YEAR", "GET_YEAR"),
                new GetDatePartTransformFunction("GET MONTH", "GET_MONTH"),
                new GetDatePartTransformFunction("GET DAY", "GET_DAY"),
                new GetDatePartTransformFunction("GET HOUR", "GET_HOUR"),
                new GetDatePartTransformFunction("GET MINUTE", "GET_MINUTE"),
                new GetDatePartTransformFunction("GET WEEKDAY", "WEEKDAY"),
                new GetDatePartTransformFunction("GET SECONDS", "SECONDS_DATEPART"),
                
                new NumberSqlTransformFunction("SQRT", "SQRT", false, ETypeKind.Float),

                new FromStringSqlTransformFunction("TO INT", "TO_INT", ETypeKind.Int),
                new FromStringSqlTransformFunction("TO DECIMAL", "TO_DECIMAL", ETypeKind.Float)
            };
            // Wraps the built collection read-only. After this, no code here adds further
            // functions.
            _functions = new ReadOnlyKeyedItemCollection<string, TransformFunction>(functions);
        }

        /// <summary>
        /// An aggregation with no fixed result type, so MIN or MAX of a DateTime or String field
        /// yields that same type. Int, Float, DateTime and String fields are accepted.
        /// </summary>
        private class MinMaxSqlTransformFunction : TransformFunction
        {
            private readonly string _name;
            private readonly string _sqlFunction;

            public MinMaxSqlTransformFunction([NotNull] string name, [NotNull] string sqlFunction)
                : base(true)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (sqlFunction == null)
                    throw new ArgumentNullException("sqlFunction");

                _name = name;
                _sqlFunction = sqlFunction;
            }

            public override string Name
            {
                get { return _name; }
            }

            public override string SqlFunction
            {
                get { return _sqlFunction; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return type == ETypeKind.Int || type == ETypeKind.Float || type == ETypeKind.DateTime || type == ETypeKind.String;
            }
        }

        /// <summary>
        /// Accepts only Int and Float fields. The aggregation flag and result type vary by
        /// instance: SUM, AVG, ABS, CEIL and FLOOR keep the field's type, while STDEV and SQRT are
        /// fixed to Float.
        /// </summary>
        private class NumberSqlTransformFunction : TransformFunction
        {
            private readonly string _name;
            private readonly string _sqlFunction;

            public NumberSqlTransformFunction([NotNull] string name, [NotNull] string sqlFunction,
                bool isAggregationFunction = false, ETypeKind? typeKind = null)
                : base(isAggregationFunction, typeKind)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (sqlFunction == null)
                    throw new ArgumentNullException("sqlFunction");

                _name = name;
                _sqlFunction = sqlFunction;
            }

            public override string Name
            {
                get { return _name; }
            }

            public override string SqlFunction
            {
                get { return _sqlFunction; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return type == ETypeKind.Int || type == ETypeKind.Float;
            }
        }

        /// <summary>
        /// Accepts only String fields and always has a fixed result type. For example, LENGTH and
        /// TO INT yield Int, TO DECIMAL yields Float, and LOWER yields String.
        /// </summary>
        private class FromStringSqlTransformFunction : TransformFunction
        {
            private readonly string _name;
            private readonly string _sqlFunction;

            public FromStringSqlTransformFunction([NotNull] string name, [NotNull] string sqlFunction, ETypeKind typeKind)
                : base(false, typeKind)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (sqlFunction == null)
                    throw new ArgumentNullException("sqlFunction");

                _name = name;
                _sqlFunction = sqlFunction;
            }

            public override string Name
            {
                get { return _name; }
            }

            public override string SqlFunction
            {
                get { return _sqlFunction; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return type == ETypeKind.String;
            }
        }

        /// <summary>
        /// An aggregation that accepts every field type and is always Int, whatever the counted
        /// field's type.
        /// </summary>
        private class CountTransformFunction : TransformFunction
        {
            public CountTransformFunction()
                : base(true, ETypeKind.Int)
            {
            }

            public override string Name
            {
                get { return "COUNT"; }
            }

            public override string SqlFunction
            {
                get { return "COUNT"; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return true;
            }
        }

        /// <summary>
        /// An aggregation over any field type. It has no fixed TypeKind, so it yields the field's
        /// own type, and it has no SQL function name.
        /// </summary>
        private class FirstTransformFunction : TransformFunction
        {
            public FirstTransformFunction() : base(true)
            {

            }

            public override string Name
            {
                get { return "FIRST"; }
            }

            public override string SqlFunction
            {
                get { return string.Empty; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return true;
            }
        }

        /// <summary>
        /// Behaves like FIRST: an aggregation over any type that keeps the field's type and has no
        /// SQL function name.
        /// </summary>
        private class LastTransformFunction : TransformFunction
        {
            public LastTransformFunction() : base(true)
            {

            }

            public override string Name
            {
                get { return "LAST"; }
            }

            public override string SqlFunction
            {
                get { return string.Empty; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return true;
            }
        }

        /// <summary>
        /// The display name "COUNT UNIQUE" differs from the SQL name "COUNT_UNIQUE". It accepts any
        /// field type and yields Int.
        /// </summary>
        private class UniqueCountTransformFunction : TransformFunction
        {
            public UniqueCountTransformFunction()
                : base(true, ETypeKind.Int)
            {
            }

            public override string Name
            {
                get { return "COUNT UNIQUE"; }
            }

            public override string SqlFunction
            {
                get { return "COUNT_UNIQUE"; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return true;
            }
        }

        /// <summary>
        /// A per-value transform that accepts any field type and always yields DateTime.
        /// </summary>
        private class ToDateTransformFunction : TransformFunction
        {
            public ToDateTransformFunction()
                : base(false, ETypeKind.DateTime)
            {
            }

            public override string Name
            {
                get { return "TO DATE"; }
            }

            public override string SqlFunction
            {
                get { return "TO_DATE"; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return true;
            }
        }

        /// <summary>
        /// Accepts only DateTime fields and always yields String.
        /// </summary>
        private class DateToCharTransformFunction : TransformFunction
        {
            private readonly string _name;
            private readonly string _sqlFunction;

            public DateToCharTransformFunction([NotNull] string name, [NotNull] string sqlFunction)
                : base(false, ETypeKind.String)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (sqlFunction == null)
                    throw new ArgumentNullException("sqlFunction");

                _name = name;
                _sqlFunction = sqlFunction;
            }

            public override string Name
            {
                get { return _name; }
            }

            public override string SqlFunction
            {
                get { return _sqlFunction; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return type == ETypeKind.DateTime;
            }
        }

        /// <summary>
        /// Accepts only DateTime fields and always yields Int, for example the year or hour part.
        /// </summary>
        private class GetDatePartTransformFunction : TransformFunction
        {
            private readonly string _name;
            private readonly string _sqlFunction;

            public GetDatePartTransformFunction([NotNull] string name, [NotNull] string sqlFunction)
                : base(false, ETypeKind.Int)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (sqlFunction == null)
                    throw new ArgumentNullException("sqlFunction");

                _name = name;
                _sqlFunction = sqlFunction;
            }

            public override string Name
            {
                get { return _name; }
            }

            public override string SqlFunction
            {
                get { return _sqlFunction; }
            }

            public override bool CanTransformField(ETypeKind type)
            {
                return type == ETypeKind.DateTime;
            }
        }

        /// <summary>
        /// The keyed collection used to build the catalog. Each function's key is its Name.
        /// </summary>
        private class TransformFunctionCollection : KeyedItemCollection<string, TransformFunction>
        {
            public TransformFunctionCollection()
            {
            }

            public TransformFunctionCollection(System.Collections.Generic.IEnumerable<TransformFunction> functions)
                : base(functions, null)
            {
            }

            /// <summary>
            /// Because the key is Name, lookups in Functions use display names such as "TO DATE",
            /// not SQL names such as "TO_DATE".
            /// </summary>
            protected override string GetKeyForItem([NotNull] TransformFunction item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                return item.Name;
            }
        }
    }
}
