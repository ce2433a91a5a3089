using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Представляет Union-запрос на объединение таблиц экземпляров и шагов процессов.
    /// </summary>
    public sealed class ProcessUnionQuery : IQuerySource<SqlUnion>
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProcessUnionQuery"/>.
        /// </summary>
        /// <param name="query">Объект SQL-инструкции Union-запроса.</param>
        /// <param name="metadata">Метаданные данных о процессах.</param>
        /// <param name="instanceId">Выражение, содержащее идентификатор экземпляра процесса.</param>
        /// <param name="properties">Коллекция выражений, содержащих значения стандартных атрибутов экземпляра процесса.</param>
        /// <param name="attributes">Коллекция выражений, содержащих значения пользовательских атрибутов экземпляра процесса.</param>
        /// <param name="translations">Коллекция выражений, содержащих значения переводов экземпляра процесса.</param>
        /// <param name="queries">Список запросов, на основе которых построена текущая инструкция запроса Union.</param>
        /// <param name="rowNumber">Выражение, содержащее позицию строки, начиная с единицы.</param>
        /// <param name="totalCount">Выражение, содержащее общее количество экземпляров процесса, которые соответствуют условиям фильтрации, 
        /// предоставленным в предложении <see cref="ProcessConditionList"/>.</param>
        /// <exception cref="ArgumentNullException">
        /// query имеет значение null.
        /// -или-
        /// metadata имеет значение null.
        /// -или-
        /// instanceId имеет значение null.
        /// -или-
        /// properties имеет значение null.
        /// </exception>
        public ProcessUnionQuery(SqlUnion query, ProcessObjectMetadata metadata, ExpressionIndex instanceId,
            IEnumerable<KeyValuePair<string, ExpressionIndex>> properties, IEnumerable<KeyValuePair<string, ExpressionIndex>> attributes = null,
            IEnumerable<KeyValuePair<string, ExpressionIndex>> translations = null,
            IList<IQueryResult<ISqlQuery>> queries = null, ExpressionIndex rowNumber = null, ExpressionIndex totalCount = null)
        {
            if (query == null) { throw new ArgumentNullException(nameof(query)); }
            if (metadata == null) { throw new ArgumentNullException(nameof(metadata)); }
            if (instanceId == null) { throw new ArgumentNullException(nameof(instanceId)); }
            // Only properties is required among the collections. Attributes, translations and
            // queries are optional and are passed through ToReadOnlyDictionary and ToReadOnlyList
            // as given.
            if (properties == null) { throw new ArgumentNullException(nameof(properties)); }

            Query = query;
            Metadata = metadata;
            InstanceId = instanceId;
            // Properties is exposed as a read-only dictionary, so callers cannot add or replace
            // expressions after construction.
            Properties = properties.ToReadOnlyDictionary();
            // Step and Time are looked up in the dictionary just built from properties, so this
            // has to run after Properties is assigned. If the key is absent, the value is null
            // rather than an exception.
            Step = ProcessMetadata.GetOrDefault(ProcessMetadata.Step, Properties, null);
            // Time is read from the property stored under the Changed key, not from a separate
            // argument.
            Time = ProcessMetadata.GetOrDefault(ProcessMetadata.Changed, Properties, null);
            Attributes = attributes.ToReadOnlyDictionary();
            Translations = translations.ToReadOnlyDictionary();
            RowNumber = rowNumber;
            TotalCount = totalCount;
            // Queries keeps the order of the list passed in. UnionAll relies on that order when it
            // merges the sources of several queries.
            Queries = queries.ToReadOnlyList();
        }

        /// <summary>
        /// Возвращает выражение, содержащее идентификатор экземпляра процесса.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="ExpressionIndex"/>, или null, если выражение не задано.
        /// </value>
        public ExpressionIndex InstanceId { get; private set; }

        /// <summary>
        /// Возвращает выражение, содержащее название текущего шага экземпляра процесса.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="ExpressionIndex"/>, или null, если выражение не задано.
        /// </value>
        public ExpressionIndex Step { get; private set; }

        /// <summary>
        /// Возвращает выражение, содержащее значение атрибута "Время изменения", экземпляра процесса согласно шага.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="ExpressionIndex"/>, или null, если выражение не задано.
        /// </value>
        public ExpressionIndex Time { get; private set; }

        /// <summary>
        /// Метаданные данных о процессах.
        /// </summary>
        public ProcessObjectMetadata Metadata { get; }

        /// <summary>
        /// Возвращает выражения, содержащие значения стандартных атрибутов экземпляра процесса.
        /// </summary>
        /// <value>
        /// Объект типа <see cref="ReadOnlyDictionary{TKey, TValue}"/>, содержащий выражения.
        /// </value>
        public ReadOnlyDictionary<string, ExpressionIndex> Properties { get; private set; }

        /// <summary>
        /// Возвращает выражения, содержащие значения пользовательских атрибутов экземпляра процесса.
        /// </summary>
        /// <value>
        /// Объект типа <see cref="ReadOnlyDictionary{TKey, TValue}"/>, содержащий выражения.
        /// Ключом в словаре является название атрибута, значением - объект типа <see cref="ExpressionIndex"/>.
        /// </value>
        public ReadOnlyDictionary<string, ExpressionIndex> Attributes { get; private set; }

        /// <summary>
        /// Возвращает выражения, содержащие значения переводов экземпляра процесса.
        /// </summary>
        /// <value>
        /// Объект типа <see cref="ReadOnlyDictionary{TKey, TValue}"/>, содержащий выражения.
        /// Ключом в словаре является название перевода, значением - объект типа <see cref="ExpressionIndex"/>.
        /// </value>
        public ReadOnlyDictionary<string, ExpressionIndex> Translations { get; private set; }

        /// <summary>
        /// Возвращает выражение, содержащее позицию строки, начиная с единицы.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="ExpressionIndex"/>, или null, если выражение не задано.
        /// </value>
        public ExpressionIndex RowNumber { get; private set; }

        /// <summary>
        /// Возвращает выражение, содержащее общее количество экземпляров процесса, которые соответствуют условиям фильтрации, предоставленным в предложении <see cref="ProcessConditionList"/>.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="ExpressionIndex"/>, или null, если выражение не задано.
        /// </value>
        public ExpressionIndex TotalCount { get; private set; }

        /// <summary>
        /// Возвращает объект SQL-инструкции Union-запроса, построенного на основе данных о процессах.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="SqlUnion"/>, или null,  если объект не задан.
        /// </value>
        public SqlUnion Query { get; private set; }

        /// <summary>
        /// Возвращает список запросов, на основе которых построена текущая инструкция запроса Union.
        /// </summary>
        /// <value>
        /// Экземпляр класса <see cref="ReadOnlyCollection{T}"/>, или null,  если объекты запросов не заданы.
        /// </value>
        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; private set; }

        /// <summary>
        /// Формирует запрос объединения заданной коллекции запросов на выборку данных о процессах.
        /// </summary>
        /// <param name="queries">Последовательность запросов на выборку данных о процессах.</param>
        /// <exception cref="ArgumentException">Если запросы для объединения отсутствуют.</exception>
        /// <returns>
        /// Экземпляр класса <see cref="ProcessUnionQuery"/>, содержащий информацию об объединении запросов.
        /// <remarks>
        /// При объединении SQL запросов генерируется запрос с использование команды Union(все строки).
        /// </remarks>
        /// </returns>
        public static ProcessUnionQuery UnionAll(params ProcessQuery[] queries)
        {
            // Only an empty array is rejected here. A single query is accepted and yields a union
            // of one SELECT.
            if (queries.Length == 0) { throw new ArgumentException("Queries must contains at least one element"); }
            // All = true keeps duplicate rows. If the same instance comes back from two queries,
            // it appears twice instead of being merged by a plain UNION.
            var union = new SqlUnion(queries.Select(query => query.Query)) { All = true };
            // The first query alone supplies every column expression of the result, since the
            // column names of a union come from its first SELECT. The other queries must therefore
            // return the same columns in the same order; their own InstanceId, Properties and
            // other expressions are not read.
            var head = queries[0];
            // Source queries are flattened in the order of the arguments, so the sources of the
            // first query come first. With two queries holding 2 and 3 sources, the list has 5
            // entries.
            var sources = queries.SelectMany(query => query.Queries).ToList();
            return new ProcessUnionQuery(union, head.Metadata, head.InstanceId, head.Properties,
                head.Attributes, head.Translations, sources, head.RowNumber, head.TotalCount);
        }
    }
}
