/*
 * Turns a KPI statement type into a SQL aggregation expression suited to the current database. The
 * static constructor builds the roll-up collection once from GetRollUps. It then indexes each
 * roll-up under every statement type it lists, so lookups by statement are direct. Each instance
 * holds connection information, so Aggregation can pick a database-specific override over the
 * common expression. The static helpers ResultType and GetSuitableAggregation answer type
 * questions from the same tables and need no connection.
 */
namespace IxbeDor.Insight.DataProcessing {
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using KPITypeData = IxbeDor.Insight.DataDefs.KPITypeData;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public sealed partial class RecordRollUpHelper {
        /// <summary>
        /// Serves as the key of RecordRollUpCollection, so a roll-up is found by its kind rather
        /// than by statement.
        /// </summary>
        private enum ERollUpType {
            Sum,
            Avg,
            Count,
            First,
            Last,
            AvgWeighted,
            Min,
            Max,
            CountDistinct,
            StdDev,
            StdDevNumber,
            Spread,
            DisplayText,
            Range
        }

        /// <summary>
        /// Immutable description of one aggregation: a fallback expression, optional per-database
        /// overrides, the statement types it serves, the field kinds it accepts and an optional
        /// result type.
        /// </summary>
        private sealed class RecordRollUp {

            public RecordRollUp(
                ERollUpType type,
                Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> commonExpression,
                IEnumerable<KeyValuePair<EDatabaseType, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>>> dbExpression,
                IEnumerable<KPITypeData.EStatementType> statements,
                IEnumerable<ETypeKind> types,
                MetadataType resultType = null
                ) {

                if (statements == null) {
                    throw new ArgumentNullException(nameof(statements));
                }

                if (types == null) {
                    throw new ArgumentNullException(nameof(types));
                }

                RollUpType = type;
                CommonExpression = commonExpression;
                DbExpression = dbExpression.ToDictionary().AsReadOnly();
                // Kept as an ordered list because Statements[0] is treated as the representative
                // statement by Aggregation and GetSuitableAggregation.
                Statements = statements.ToReadOnlyList();
                // Stored as a set because callers only test membership, through Types.Contains.
                Types = types.ToHashSet().AsReadOnly();
                ResultType = resultType;
            }

            private Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> CommonExpression { get; }

            private ReadOnlyDictionary<EDatabaseType, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>> DbExpression { get; }

            public ERollUpType RollUpType { get; }

            public ReadOnlyCollection<KPITypeData.EStatementType> Statements { get; }

            public ReadOnlyHashSet<ETypeKind> Types { get; }

            public MetadataType ResultType { get; }


            public ITypedExpression<ISqlExpression> Aggregate(ITypedExpression<ISqlExpression> column, ITypedExpression<ISqlExpression> weight = null, EDatabaseType? type = null) {

                // If a database type is given and has an override, that override is used;
                // otherwise CommonExpression is used. For example, with an override only for one
                // database, any other database type falls back to the common expression. If the
                // chosen function is null, the ?.Invoke returns null. Functions registered with
                // one argument ignore the weight.
                var expression = type != null ? DbExpression.GetValueOrDefault(type.Value, CommonExpression) : CommonExpression;
                return expression?.Invoke(column, weight);
            }

            /// <summary>
            /// True when either kind of expression exists. With only overrides and a database type
            /// they do not cover, Aggregate can still return null.
            /// </summary>
            public bool HasExpression {
                get {
                    return CommonExpression != null || DbExpression.Any();
                }
            }

        }

        /// <summary>
        /// Fluent builder: each setter returns this so calls chain. Build reads the state at the
        /// moment it is called, so it must come after all setters.
        /// </summary>
        private sealed class RecordRollUpBuilder {

            public RecordRollUpBuilder(ERollUpType type, params KPITypeData.EStatementType[] statemens) {
                RollUpType = type;
                // Duplicate statement types collapse here before they reach RecordRollUp.
                Statements = statemens.ToHashSet().AsReadOnly();
                Expression = new Dictionary<EDatabaseType, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>>();
                Types = new HashSet<ETypeKind>();
            }

            private ERollUpType RollUpType { get; }
            private ReadOnlyHashSet<KPITypeData.EStatementType> Statements { get; }
            private HashSet<ETypeKind> Types { get; }
            private IDictionary<EDatabaseType, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>> Expression { get; }
            private Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> CommonExpression { get; set; }
            private MetadataType ResultType { get; set; }


            public RecordRollUpBuilder AddTypes(params ETypeKind[] types) {
                Types.AddRange(types);
                return this;
            }

            public RecordRollUpBuilder SetResultType(MetadataType resultType) {
                ResultType = resultType;
                return this;
            }

            /// <summary>
            /// A non-null dbType stores or replaces that database's override. A null dbType sets
            /// the common fallback. A repeated call with the same target keeps the last function.
            /// </summary>
            public RecordRollUpBuilder SetFunction(Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> weightedExpression, EDatabaseType? dbType = null) {

                if (dbType != null) {
                    Expression[dbType.Value] = weightedExpression;
                }
                else {
                    CommonExpression = weightedExpression;
                }

                return this;
            }

            /// <summary>
            /// Adapts a single-argument function to the two-argument form by discarding the weight.
            /// </summary>
            public RecordRollUpBuilder SetFunction(Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> getExpression, EDatabaseType? dbType = null) {
                return SetFunction((column, weight) => getExpression(column), dbType);
            }

            public RecordRollUp Build() {
                return new RecordRollUp(RollUpType, CommonExpression, Expression, Statements, Types, ResultType);
            }

        }

        /// <summary>
        /// Collection keyed by roll-up type; its enumeration order matters because
        /// GetSuitableAggregation takes the first roll-up that accepts a field kind.
        /// </summary>
        private sealed class RecordRollUpCollection : KeyedItemCollection<ERollUpType, RecordRollUp> {

            public RecordRollUpCollection(IEnumerable<RecordRollUp> items) : base(items) {
            }

            protected override ERollUpType GetKeyForItem(RecordRollUp item) {
                return item.RollUpType;
            }

        }

        private static readonly RecordRollUpCollection RollUps;

        /// <summary>
        /// Reverse index from statement type to the roll-up that serves it.
        /// </summary>
        private static readonly ReadOnlyDictionary<KPITypeData.EStatementType, RecordRollUp> StatementRollUp;

        private ConnectionInformation ConnectionInformation { get; }

        internal RecordRollUpHelper(ConnectionInformation connectionInformation) {
            if (connectionInformation == null) {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            ConnectionInformation = connectionInformation;
        }

        /// <summary>
        /// RollUps must exist before StatementRollUp is derived from it. SelectMany flattens each
        /// roll-up into one pair per statement: a roll-up listing statements A and B yields (A,
        /// roll-up) and (B, roll-up).
        /// </summary>
        static RecordRollUpHelper() {

            RollUps = GetRollUps();
            StatementRollUp = RollUps.SelectMany(item => item.Statements, (item, type) => Pair.Create(type, item))
                                     .ToDictionary().AsReadOnly();
        }

        internal ITypedExpression<ISqlExpression> Aggregation(KPITypeData.EStatementType type,
                                                              ITypedExpression<ISqlExpression> column,
                                                              ITypedExpression<ISqlExpression> weight = null,
                                                              string displayText = null) {

            if (column == null) {
                throw new ArgumentNullException(nameof(column));
            }

            // The dictionary indexer throws KeyNotFoundException for a statement type that no
            // roll-up lists.
            var funcType = StatementRollUp[type];

            if (funcType.HasExpression) {
                // Passing the connection's database type lets Aggregate prefer that database's
                // override.
                return funcType.Aggregate(column, weight, ConnectionInformation.DatabaseType);
            }
            else if (funcType.Statements[0] == KPITypeData.EStatementType.DisplayTextFunctionForEvent) {
                return TypedExpression.Create(new SqlConstant(displayText), ETypeKind.String);
            }

            return null;
        }

        public static ETypeKind ResultType(KPITypeData.EStatementType type, ETypeKind fieldType) {
            // Falls back to the field's own kind when the statement is unknown or its roll-up sets
            // no ResultType.
            return StatementRollUp.GetValueOrDefault(type)?.ResultType?.Kind ?? fieldType;
        }

        /// <summary>
        /// NumberFunctionForEvent is always accepted as is. Any other requested statement is kept
        /// only if its roll-up accepts the field kind. Otherwise the first roll-up in RollUps order
        /// that accepts the kind supplies its first statement. If no roll-up accepts it, the result
        /// is NumberFunctionForEvent. For example, a statement whose roll-up rejects the given kind
        /// is replaced by the first statement of the earliest roll-up listing that kind.
        /// </summary>
        public static KPITypeData.EStatementType GetSuitableAggregation(ETypeKind type, KPITypeData.EStatementType stype) {
            if (stype == KPITypeData.EStatementType.NumberFunctionForEvent) {
                return stype;
            }

            var statement = StatementRollUp.GetValueOrDefault(stype);

            if (statement != null && statement.Types.Contains(type)) {
                return stype;
            }

            statement = RollUps.FirstOrDefault(item => item.Types.Contains(type));

            return statement?.Statements[0] ?? KPITypeData.EStatementType.NumberFunctionForEvent;
        }

    }

}
