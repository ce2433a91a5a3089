/*
 * Turns translation tables into compiled delegates that rewrite cells of query result rows with
 * translated values. Build walks the query parameters. For each drill-down or series that names a
 * translation, GetTranslation finds the translation table's container and returns a parameterless
 * lambda. That lambda loads the table's rows through CallContainer and folds them, via
 * MapDictionaryLambda, into a Dictionary from the "Item Id" dimension to a name dimension. The
 * appliers produced by RowAssignExpression invoke that lambda and then loop over every row,
 * replacing the cell at a fixed index with a new cell built from the old value and its dictionary
 * lookup.
 */
namespace Ixbedor.Insight.Node.Services
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Holds the containers and query parameters that every translation lookup reuses. The user
    /// filters of Parameters are copied into each translation query, and Build reads its
    /// drill-downs and series lists.
    /// </summary>
    public sealed class TranslationTableExpressions
    {
        /// <summary>
        /// Bundles a concrete Dictionary&lt;K,V&gt; type with the reflected Add and
        /// GetValueOrDefault methods for it, so expression trees can create, fill and query that
        /// dictionary.
        /// </summary>
        public sealed class DictionaryDesciption
        {
            private const string GetValueOrDefaultName = "GetValueOrDefault";
            private const string AddName = "Add";
            /// <summary>
            /// An instance field initializer, so it runs before the constructor body, which closes
            /// this open generic method over the key and value types.
            /// </summary>
            private readonly MethodInfo GetValueOrDefaultBase = typeof(DictionaryExtensions).GetMethod(GetValueOrDefaultName);
            /// <summary>
            /// Both arguments are required. Type, GetValueOrDefaultInfo and AddInfo are all derived
            /// from them, so one instance describes exactly one key/value pairing.
            /// </summary>
            public DictionaryDesciption(Type keyType, Type valueType)
            {
                if (keyType == null)
                {
                    throw new ArgumentNullException("keyType");
                }

                if (valueType == null)
                {
                    throw new ArgumentNullException("valueType");
                }

                KeyType = keyType;
                ValueType = valueType;
                Type = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
                GetValueOrDefaultInfo = GetValueOrDefaultBase.MakeGenericMethod(keyType, valueType);
                // Dictionary<K,V> has only one public method named Add, so the name alone resolves
                // it without listing parameter types.
                AddInfo = Type.GetMethod(AddName);
            }

            private MethodInfo GetValueOrDefaultInfo { get; }

            private MethodInfo AddInfo { get; }

            public Type KeyType { get; }

            public Type ValueType { get; }

            public Type Type { get; }

            /// <summary>
            /// Builds a static call to the DictionaryExtensions method, passing the dictionary
            /// expression as its first argument. When defaultValue is omitted, default(ValueType)
            /// is passed as the fallback argument.
            /// </summary>
            public MethodCallExpression GetValueOrDefault(Expression instance, Expression key, Expression defaultValue = null)
            {
                if (instance == null)
                {
                    throw new ArgumentNullException("instance");
                }

                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                return Expression.Call(null, GetValueOrDefaultInfo, instance, key, defaultValue ?? Expression.Default(ValueType));
            }

            /// <summary>
            /// Builds an instance call instance.Add(key, value). At run time, Dictionary.Add throws
            /// on a key that is already present or on a null key.
            /// </summary>
            public MethodCallExpression Add(Expression instance, Expression key, Expression value)
            {
                if (instance == null)
                {
                    throw new ArgumentNullException("instance");
                }

                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                return Expression.Call(instance, AddInfo, key, value);
            }

        }

        /// <summary>
        /// Supplies the pieces of a foreach loop for expression trees: an enumerator variable,
        /// typed Current and MoveNext expressions, and MakeLoop to put them together over
        /// Collection.
        /// </summary>
        public sealed class EnumerableDesciption
        {
            private const string GetEnumeratorName = "GetEnumerator";
            private const string EnumeratorCurrentPropertyName = "Current";
            private const string EnumeratorMoveNextName = "MoveNext";

            public EnumerableDesciption(Expression collection, Type itemType)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }

                if (itemType == null)
                {
                    throw new ArgumentNullException("itemType");
                }

                Collection = collection;
                var enumerableType = typeof(IEnumerable<>).MakeGenericType(itemType);
                // GetEnumerator comes from IEnumerable<T>, so the call returns the typed
                // IEnumerator<T> that can be assigned to RowsEnumerator.
                GetEnumerator = enumerableType.GetMethod(GetEnumeratorName);
                EnumeratorType = typeof(IEnumerator<>).MakeGenericType(itemType);
                var enumeratorCurrentPropertyInfo = EnumeratorType.GetProperty(EnumeratorCurrentPropertyName);
                // One enumerator variable per instance. Current and MoveNext are both bound to it,
                // so they only mean something inside the block that MakeLoop declares.
                RowsEnumerator = Expression.Parameter(EnumeratorType, "rowsEnumerator");
                Current = Expression.Property(RowsEnumerator, enumeratorCurrentPropertyInfo);
                // MoveNext is read from the non-generic IEnumerator because IEnumerator<T> only
                // inherits it, and Type.GetMethod on an interface does not search the interfaces
                // it inherits.
                MoveNext = Expression.Call(RowsEnumerator, typeof(System.Collections.IEnumerator).GetMethod(EnumeratorMoveNextName));
            }

            private MethodInfo GetEnumerator { get; }

            private ParameterExpression RowsEnumerator { get; }

            public Type EnumeratorType { get; }

            public Expression Collection { get; }

            public MemberExpression Current { get; }

            public MethodCallExpression MoveNext { get; }

            /// <summary>
            /// Produces a block that declares the enumerator, assigns it from
            /// Collection.GetEnumerator(), and then repeats bodyExpression while MoveNext returns
            /// true. Inside the body, Current reads the present item.
            /// </summary>
            public Expression MakeLoop(Expression bodyExpression)
            {
                if (bodyExpression == null)
                {
                    throw new ArgumentNullException("bodyExpression");
                }

                var ifBreak = Expression.Label();
                // Each pass tests MoveNext first. A false result jumps to the ifBreak label and
                // ends the loop, so an empty collection never runs the body.
                var loop = Expression.Loop(Expression.IfThenElse(MoveNext, bodyExpression, Expression.Break(ifBreak)), ifBreak);
                return Expression.Block(new[] { RowsEnumerator },
                                        Expression.Assign(RowsEnumerator, Expression.Call(Collection, GetEnumerator)),
                                        loop);
            }
        }

        /// <summary>
        /// Log may be null. It is only passed along to the container calls.
        /// </summary>
        internal TranslationTableExpressions(ModelContainers containers, ObjectQueryParameters parameters,
            LogWriter log = null)
        {
            if (containers == null)
            {
                throw new ArgumentNullException("containers");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            Containers = containers;
            Parameters = parameters;
            Log = log;
        }

        public ObjectQueryParameters Parameters { get; }

        private ModelContainers Containers { get; }

        private LogWriter Log { get; }

        /// <summary>
        /// Compiles the applier for one series. idx is that series' position in
        /// Parameters.Serieses, and the applier rewrites row.Values[idx] in every row.
        /// </summary>
        private Action<ICollection<ResultRow>> BuildApplier(QuerySeries series, int idx, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }

            // A series without a translation reference is accepted only when its own source object
            // is a translation table.
            if (!series.Translation.HasValue)
            {
                if (series.Source.ObjectId.ObjectType != ObjectType.TranslationTable)
                {
                    throw new System.InvalidOperationException("series.Translation == null && series.Source.ObjectId.ObjectType != ObjectType.TranslationTable");
                }
            }

            var isTranslationSeries = series.IsTranslationSeries();

            // A translation series uses its own source as the table to look up. Any other series
            // uses the table referenced by its Translation.
            var sourceReference = (isTranslationSeries) ? (series.Source) : series.Translation.Value;

            var translation = GetTranslation(sourceReference, cancellationToken);

            return SeriesTranslationApplierLambda(translation.Item1, translation.Item2, idx, isTranslationSeries).Compile();

        }

        /// <summary>
        /// Compiles the applier for one drill-down. The drill-down position is left as a parameter
        /// because it is only known when Build's delegate walks the keys.
        /// </summary>
        private Action<int, ICollection<ResultRow>> BuildApplier(QueryDrillDown drillDown, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException("drillDown");
            }
            if (drillDown.Translation == null)
            {
                throw new ArgumentNullException("drillDown.Translation");
            }

            var translation = GetTranslation(drillDown.Translation.Value, cancellationToken);

            return DrillDownTranslationApplierLambda(translation.Item1, translation.Item2).Compile();

        }

        /// <summary>
        /// Compiles every needed applier up front and returns one delegate that applies them all to
        /// a batch of rows. Drill-downs are rewritten first, then series.
        /// </summary>
        public Action<IEnumerable<DrillDownKey>, ICollection<ResultRow>> Build(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only drill-downs with a translation get an applier, keyed by their Key. ToDictionary
            // throws if two such drill-downs share a key.
            var drillDownAppliers = Parameters
                .DrillDowns
                .Where(item => item.Translation != null)
                .ToDictionary(item => item.Key, item => BuildApplier(item, cancellationToken));

            // The counter is incremented before the Where filter, so each applier keeps the
            // series' position in the full list. For series A (untranslated), B and C, the
            // appliers get indexes 1 and 2.
            int seriesIdx = 0;

            // ToList forces the lazy Select exactly once, so seriesIdx is advanced only during
            // this enumeration.
            var seriesAppliers = Parameters
                .Serieses
                .Select(item => new { idx = seriesIdx++, item })
                .Where(item => item.item.Translation != null || item.item.IsTranslationSeries())
                .Select(item => new
                {
                    item,
                    appier = BuildApplier(item.item, item.idx, cancellationToken)
                })
                .Select(item => item.appier)
                .ToList();

            // keys gives the drill-down order of the rows. A key's position is the index of its
            // value in each row's DrillDowns.
            return (keys, rows) =>
            {
                // An empty batch returns before any translation table is loaded, because each
                // applier loads its table when it is invoked.
                if (rows.Count == 0)
                {
                    return;
                }

                var idx = 0;

                // For keys [k0, k1, k2] where only k1 has a translated drill-down, the only call
                // is applier(1, rows), which rewrites DrillDowns[1] in every row.
                foreach (var key in keys)
                {
                    Action<int, ICollection<ResultRow>> applier;
                    if (drillDownAppliers.TryGetValue(key, out applier))
                    {
                        applier(idx, rows);
                    }
                    idx++;
                }

                seriesAppliers.ForEach(item => item(rows));
            };

        }

        /// <summary>
        /// Wraps RowAssignExpression for series cells. The series index is fixed as a constant, so
        /// the resulting lambda only needs the rows.
        /// </summary>
        private static Expression<Action<ICollection<ResultRow>>> SeriesTranslationApplierLambda(LambdaExpression getTranslation,
                                                                                                 DictionaryDesciption dictionaryDesciption,
                                                                                                 int seriesIndex,
                                                                                                 bool isTranslationSeries = false)
        {
            if (getTranslation == null)
            {
                throw new ArgumentNullException("getTranslation");
            }

            if (dictionaryDesciption == null)
            {
                throw new ArgumentNullException("dictionaryDesciption");
            }

            // Reflected members shared by the local factories below. The ResultCell constructor
            // and Value property are found even when they are not public.
            var valuesIndexer = typeof(Collection<ResultCell>).GetMethod("get_Item", new[] { typeof(int) });
            var resultCellValue = typeof(ResultCell).GetProperty("Value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var resultCellConstructor = typeof(ResultCell).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                                          null,
                                                                          new[] { typeof(object), typeof(object), typeof(object), typeof(IEnumerable<KeyValuePair<AggregationKind, object>>) },
                                                                          null);
            var cellValueGetter = typeof(ResultRow).GetProperty("Values");
            // A translation series' cell gets null as its first constructor argument. Other series
            // keep the old cell value there. In both cases the looked-up translation is the second
            // argument.
            var getCellValue = isTranslationSeries
                ? MakeValueField()
                : MakeTranslationField();


            // The dictionary key for each row is the current Value of row.Values[idx], read by
            // MakeGetDictionaryValue.
            var rowAssignment = RowAssignExpression<ResultCell>(getTranslation, dictionaryDesciption,
                                                                cellValueGetter, getCellValue,
                                                                MakeGetDictionaryValue());

            var parameterCollection = Expression.Parameter(typeof(ICollection<ResultRow>));
            // Expression.Invoke binds the constant series index to the idx parameter of the row
            // assignment lambda.
            var result =
                Expression.Lambda<Action<ICollection<ResultRow>>>(
                    Expression.Invoke(rowAssignment,
                                      Expression.Constant(seriesIndex),
                                      parameterCollection),
                        parameterCollection);

            return result;

            // Builds (idx, row, translation) => new ResultCell(row.Values[idx].Value, translation,
            // null, null). This reads the old cell before it is replaced.
            Expression<Func<int, ResultRow, object, ResultCell>> MakeTranslationField()
            {
                var parameterIdx = Expression.Parameter(typeof(int), "idx");
                var parameterRow = Expression.Parameter(typeof(ResultRow), "row");
                var parameterTranslation = Expression.Parameter(typeof(object), "translation");

                var x = Expression.Lambda<Func<int, ResultRow, object, ResultCell>>(
                            Expression.New(
                                resultCellConstructor,
                                Expression.Property(
                                    Expression.Call(
                                        Expression.Property(parameterRow, typeof(ResultRow).GetMethod("get_Values")),
                                        valuesIndexer,
                                        parameterIdx
                                        ),
                                    resultCellValue
                                    ),
                                parameterTranslation,
                                Expression.Constant(null, typeof(object)),
                                Expression.Constant(null, typeof(IEnumerable<KeyValuePair<AggregationKind, object>>))
                                ),
                            parameterIdx,
                            parameterRow,
                            parameterTranslation
                        );

                return x;
            }

            // Builds (idx, row, translation) => new ResultCell(null, translation, null, null). The
            // row and idx parameters are declared only so that the signature matches
            // MakeTranslationField.
            Expression<Func<int, ResultRow, object, ResultCell>> MakeValueField()
            {
                var parameterIdx = Expression.Parameter(typeof(int), "idx");
                var parameterRow = Expression.Parameter(typeof(ResultRow), "row");
                var parameterTranslation = Expression.Parameter(typeof(object), "translation");

                var x = Expression.Lambda<Func<int, ResultRow, object, ResultCell>>(
                            Expression.New(
                                resultCellConstructor,
                                Expression.Constant(null, typeof(object)),
                                parameterTranslation,
                                Expression.Constant(null, typeof(object)),
                                Expression.Constant(null, typeof(IEnumerable<KeyValuePair<AggregationKind, object>>))
                                ),
                            parameterIdx,
                            parameterRow,
                            parameterTranslation
                        );

                return x;
            }

            // Builds (idx, row) => row.Values[idx].Value, the object that RowAssignExpression
            // converts to the dictionary key type.
            Expression<Func<int, ResultRow, object>> MakeGetDictionaryValue()
            {
                var parameterIdx = Expression.Parameter(typeof(int), "idx");
                var parameterRow = Expression.Parameter(typeof(ResultRow), "row");
                var x = Expression.Lambda<Func<int, ResultRow, object>>(
                    Expression.Property(
                        Expression.Call(
                            Expression.Property(parameterRow, typeof(ResultRow).GetMethod("get_Values")),
                            valuesIndexer,
                            parameterIdx),
                        resultCellValue
                    ),
                    parameterIdx,
                    parameterRow
                );

                return x;
            }
        }

        /// <summary>
        /// The drill-down counterpart of SeriesTranslationApplierLambda. It works on row.DrillDowns
        /// and returns an applier that still takes the drill-down index.
        /// </summary>
        private static Expression<Action<int, ICollection<ResultRow>>> DrillDownTranslationApplierLambda(Expression getTranslation,
                                                                                                          DictionaryDesciption dictionaryDesciption)
        {
            if (getTranslation == null)
            {
                throw new ArgumentNullException("getTranslation");
            }

            if (dictionaryDesciption == null)
            {
                throw new ArgumentNullException("dictionaryDesciption");
            }

            // The getter and constructor of ResultDrillDown are looked up including non-public
            // members.
            var valuesIndexer = typeof(Collection<ResultDrillDown>).GetMethod("get_Item", new[] { typeof(int) });
            var resultDrillDownValue = typeof(ResultDrillDown).GetMethod("get_Value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var drillDownValueGetter = typeof(ResultRow).GetProperty("DrillDowns");

            var parameterIdx = Expression.Parameter(typeof(int), "idx");
            var parameterRow = Expression.Parameter(typeof(ResultRow), "row");
            var parameterTranslation = Expression.Parameter(typeof(object), "translation");

            // Builds (idx, row, translation) => new ResultDrillDown(row.DrillDowns[idx].Value,
            // translation), so the original value is kept next to its translation.
            var newResultValue = Expression.Lambda<Func<int, ResultRow, object, ResultDrillDown>>(
                                    Expression.New(
                                        typeof(ResultDrillDown).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                                               null,
                                                                               new[] { typeof(object), typeof(object) },
                                                                               null),
                                        Expression.Property(
                                            Expression.Call(
                                                Expression.Property(parameterRow, typeof(ResultRow).GetMethod("get_DrillDowns", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)),
                                                valuesIndexer,
                                                parameterIdx
                                            ),
                                            resultDrillDownValue),
                                        parameterTranslation),
                                    parameterIdx,
                                    parameterRow,
                                    parameterTranslation
                                );

            // Fresh parameter objects give the key-reading lambda its own idx and row, separate
            // from those of newResultValue.
            parameterIdx = Expression.Parameter(typeof(int), "idx");
            parameterRow = Expression.Parameter(typeof(ResultRow), "row");
            var getValue = Expression.Lambda<Func<int, ResultRow, object>>(
                                Expression.Property(
                                    Expression.Call(
                                        Expression.Property(parameterRow, typeof(ResultRow).GetMethod("get_DrillDowns", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)),
                                        valuesIndexer,
                                        parameterIdx
                                    ),
                                    resultDrillDownValue),
                                parameterIdx,
                                parameterRow
                            );

            return RowAssignExpression<ResultDrillDown>(getTranslation, dictionaryDesciption,
                                                        drillDownValueGetter, newResultValue, getValue);
        }

        /// <summary>
        /// Builds (idx, rows) =&gt; { dic = getTranslation(); foreach row in rows: row.P[idx] =
        /// newResultValue(idx, row, (object)GetValueOrDefault(dic, (K)getValue(idx, row))) }, where
        /// P is rowPropertyInfo.
        /// </summary>
        private static Expression<Action<int, ICollection<ResultRow>>> RowAssignExpression<TValue>(Expression getTranslation,
                                                                                                    DictionaryDesciption dictionaryDesciption,
                                                                                                    PropertyInfo rowPropertyInfo,
                                                                                                    Expression<Func<int, ResultRow, object, TValue>> newResultValue,
                                                                                                    Expression<Func<int, ResultRow, object>> getValue)
        {
            if (getTranslation == null)
            {
                throw new ArgumentNullException("getTranslation");
            }

            if (dictionaryDesciption == null)
            {
                throw new ArgumentNullException("dictionaryDesciption");
            }

            if (rowPropertyInfo == null)
            {
                throw new ArgumentNullException("rowPropertyInfo");
            }

            if (newResultValue == null)
            {
                throw new ArgumentNullException("newResultValue");
            }

            if (getValue == null)
            {
                throw new ArgumentNullException("getValue");
            }

            var parameterIdx = Expression.Parameter(typeof(int));
            var parameterRows = Expression.Parameter(typeof(ICollection<ResultRow>));
            // The indexer of the row property's collection type, used as the assignment target
            // P[idx].
            var valuesIndexer = rowPropertyInfo.PropertyType.GetProperty("Item");

            // The dictionary is loaded once per call of the applier and is then shared by all rows
            // in that call.
            var translationDic = Expression.Parameter(dictionaryDesciption.Type, "translationDic");

            var rowsEnumerator = new EnumerableDesciption(parameterRows, typeof(ResultRow));

            // For a non-translation series with dictionary {7: "Seven"} and row.Values[1].Value
            // equal to a boxed 7, cell 1 becomes new ResultCell(7, "Seven", null, null).
            var loop = rowsEnumerator.MakeLoop(
                            Expression.Assign(
                                Expression.MakeIndex(
                                    Expression.Property(
                                            rowsEnumerator.Current,
                                            rowPropertyInfo
                                    ),
                                    valuesIndexer,
                                    new[] { parameterIdx }),
                                Expression.Invoke(newResultValue,
                                    parameterIdx,
                                    rowsEnumerator.Current,
                                    Expression.Convert(
                                        dictionaryDesciption.GetValueOrDefault(translationDic,
                                                Expression.Convert(
                                                        Expression.Invoke(getValue,
                                                                            parameterIdx,
                                                                            rowsEnumerator.Current
                                                                        ),
                                                        dictionaryDesciption.KeyType
                                                    )
                                        ),
                                    typeof(object)))));

            // The dictionary must be assigned before the loop, because every iteration reads
            // translationDic.
            var body = Expression.Block(
                    new[] { translationDic },
                    Expression.Assign(translationDic, Expression.Invoke(getTranslation)),
                    loop);

            var lambda = Expression.Lambda<Action<int, ICollection<ResultRow>>>(body,
                                parameterIdx,
                                parameterRows);

            return lambda;
        }

        /// <summary>
        /// Returns a parameterless lambda that calls this.CallContainer with constants captured
        /// now: the query parameters, plan key, compiled row-to-dictionary callback and
        /// cancellation token.
        /// </summary>
        private LambdaExpression GetTranslationLambda(Type translationType,
                                                      ObjectQueryParameters parameters,
                                                      string planKey,
                                                      FieldModelMetadata key,
                                                      FieldModelMetadata value,
                                                      CancellationToken cancellationToken = default(CancellationToken))
        {
            if (translationType == null)
            {
                throw new ArgumentNullException("translationType");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (planKey == null)
            {
                throw new ArgumentNullException("planKey");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The compiled callback is a Func<IEnumerable<TModel>, Dictionary<K,V>>, which matches
            // the callback parameter of CallContainer when TResult is the same Dictionary type.
            var callbackDelegate = MapDictionaryLambda(translationType, key, value).Compile();
            var modelKeyType = key.PropertyInfo.PropertyType;
            var modelValueType = value.PropertyInfo.PropertyType;
            var returnType = typeof(Dictionary<,>).MakeGenericType(modelKeyType, modelValueType);

            // GetMethod with no binding flags finds only public members, which is why
            // CallContainer has to be public.
            var containerCall = typeof(TranslationTableExpressions).GetMethod("CallContainer")
                                                                   .MakeGenericMethod(translationType, returnType);

            // The cancellation token is fixed here, so later loads through this lambda observe the
            // token that was given when the applier was built.
            return Expression.Lambda(
                        Expression.Call(
                                Expression.Constant(this),
                                containerCall,
                                Expression.Constant(parameters),
                                Expression.Constant(planKey),
                                Expression.Constant(callbackDelegate),
                                Expression.Constant(cancellationToken)));
        }

        /// <summary>
        /// Finds the container for the referenced translation table and returns the loading lambda
        /// together with the matching DictionaryDesciption. Both are built from the same key and
        /// value metadata, so their dictionary types agree.
        /// </summary>
        public Tuple<LambdaExpression, DictionaryDesciption> GetTranslation(ObjectReference reference, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A copy of the outer parameters, pointed at the translation table's object.
            var translationQueryParameters = new ObjectQueryParameters(Parameters, false)
            {
                ObjectId = reference.ObjectId
            };

            // The query asks for a single series over the referenced object, named by the
            // reference's string form.
            translationQueryParameters.AllSerieses.Add(new QuerySeries(reference, reference.ToString(), null));

            // The outer user filters also restrict the translation query.
            translationQueryParameters.UserFilters.Add(Parameters.UserFilters);

            string planKey;
            ModelMetadata modelMetadata;
            // Resolves the plan key and model metadata for this query. A failure is raised as
            // InvalidOperationException with the table's object id.
            if (!Containers.GetContainerInfo(translationQueryParameters, out planKey, out modelMetadata))
            {
                throw new InvalidOperationException(
                    string.Format("Container with translation table {0} not found.", reference.ObjectId));
            }

            // The key of the translation dictionary is always the "Item Id" dimension.
            var metadataId = modelMetadata.Dimensions["Item Id"];

            // The value is the dimension named by reference.Name.Or("Name").
            var name = reference.Name.Or("Name");
            var metadataName = modelMetadata.Dimensions[name];

            return Tuple.Create(
                GetTranslationLambda(modelMetadata.ModelType, translationQueryParameters,
                    planKey, metadataId, metadataName, cancellationToken),
                new DictionaryDesciption(metadataId.PropertyInfo.PropertyType, metadataName.PropertyInfo.PropertyType));
        }

        /// <summary>
        /// Builds rows =&gt; { var d = new Dictionary&lt;K,V&gt;(); foreach row in rows:
        /// d.Add(row.key, row.value); return d; }. Two rows with the same key make Add throw.
        /// </summary>
        internal LambdaExpression MapDictionaryLambda(Type translationModelType, FieldModelMetadata key, FieldModelMetadata value)
        {
            if (translationModelType == null)
            {
                throw new ArgumentNullException("translationModelType");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The parameter is typed IEnumerable<TModel>, so Expression.Lambda infers a Func of
            // that type returning the dictionary.
            var parameterRows = Expression.Parameter(typeof(IEnumerable<>).MakeGenericType(translationModelType), "translationRows");
            var translationKeyPropertyInfo = key.PropertyInfo;
            var translationValuePropertyInfo = value.PropertyInfo;
            var dictionaryDesciption = new DictionaryDesciption(translationKeyPropertyInfo.PropertyType, translationValuePropertyInfo.PropertyType);
            var enumerableDesciption = new EnumerableDesciption(parameterRows, translationModelType);

            var parameterDic = Expression.Parameter(dictionaryDesciption.Type, "dictionary");

            // The dictionary variable is the last expression in the block, so it becomes the
            // lambda's return value.
            var body = Expression.Block(new[] { parameterDic },
                                        Expression.Assign(parameterDic, Expression.New(dictionaryDesciption.Type)),
                                        enumerableDesciption.MakeLoop(
                                            dictionaryDesciption.Add(parameterDic,
                                                                    Expression.Property(enumerableDesciption.Current, translationKeyPropertyInfo),
                                                                    Expression.Property(enumerableDesciption.Current, translationValuePropertyInfo)))
                                            ,
                                        parameterDic
                            );


            var lambda = Expression.Lambda(body,
                parameterRows);

            return lambda;
        }

        /// <summary>
        /// Runs a query against the container registered under planKey and hands its rows to
        /// callback, returning the callback's result. It is public so that GetTranslationLambda can
        /// find it by reflection.
        /// </summary>
        public TResult CallContainer<TModel, TResult>(
            ObjectQueryParameters parameters,
            string planKey, Func<IEnumerable<TModel>, TResult> callback,
            CancellationToken cancellationToken = default(CancellationToken))
            where TModel : class
        {
            // The container is requested as MetricsMartObjectContainer<TModel>. Log is passed
            // through and may be null.
            return Containers.CallContainer<MetricsMartObjectContainer<TModel>, TResult>(planKey, container =>
            {
                // The builder has to produce TModel rows of the same TModel, or the rows could not
                // be passed to a callback typed for IEnumerable<TModel>.
                var builder = container.CreateBuilder(Containers, parameters,
                    Log) as ResultBuilder<TModel, TModel>;

                if (builder == null)
                {
                    throw new InvalidOperationException("Wrong builder was created");
                }

                // The selected rows go straight to the callback, which builds the dictionary from
                // them inside this container call.
                var rows = builder.Select(cancellationToken);
                return callback.Invoke(rows);
            }, Log);

        }
    }
}
