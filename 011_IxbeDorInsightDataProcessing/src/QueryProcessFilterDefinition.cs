using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using static IxbeDor.Insight.Common.Comparers;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing.Expressions;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    ///   Represents the query process filter definition.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class QueryProcessFilterDefinition : QueryProcessItem
    {
        /// <summary>
        ///   Gets the process filter expression.
        /// </summary>
        [DataMember(Name = "Expression")]
        private readonly ObjectExpression expression;

        /// <summary>
        ///   Initializes a new instance of the <see cref="QueryProcessFilterDefinition"/> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="expression">The expression.</param>
        public QueryProcessFilterDefinition(ObjectId objectId, ObjectId processId, ObjectExpression expression)
            : base(objectId, processId)
        {
            // The expression is stored as given, with no null check, so a null expression can
            // reach serialization and the log output; only Create guarantees one built from filter
            // options.
            this.expression = expression;
        }

        /// <summary>
        ///   Gets a comparer that considers identifiers when comparing <see cref="IQueryProcessItem"/> instances.
        /// </summary>
        /// <value>
        ///   A comparer that considers identifiers when comparing <see cref="IQueryProcessItem"/> instances.
        /// </value>
        public static new IEqualityComparer<QueryProcessFilterDefinition> ByObjectIdEqualityComparer => QueryProcessItem.ByObjectIdEqualityComparer;

        /// <summary>
        ///   Gets the process filter expression.
        /// </summary>
        /// <value>
        ///   The process filter expression.
        /// </value>
        public ObjectExpression Expression => expression;

        /// <summary>
        ///   Creates the query process filter definition from the specified process filter definition.
        /// </summary>
        /// <param name="filter">The process filter definition.</param>
        /// <param name="project">The project.</param>
        /// <returns>
        ///   The new instance of the <see cref="QueryProcessFilterDefinition"/> class.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <para><paramref name="filter"/> is <see langword="null"/>.</para>
        ///   <para>-or-</para>
        ///   <para><paramref name="project"/> is <see langword="null"/>.</para>
        /// </exception>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static QueryProcessFilterDefinition Create(ProcessFilterDefinition filter, Project project)
        {
            // All four checks run before any id is read, so a filter with no process or no options
            // fails here as an argument error instead of a null dereference further down.
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (filter.Process == null) throw new ArgumentException("Process == null", nameof(filter));
            if (filter.ProcessFilterOptions == null) throw new ArgumentException("ProcessFilterOptions == null", nameof(filter));

            // The key of the definition is the filter's own object id, while the process id only
            // links it to its process; collections key on the first one.
            var objectId = filter.ObjectId();
            var processId = filter.Process.ObjectId();
            // The filter options are compiled against the project and the process id together, so
            // the same options under a different process yield a different expression.
            var expression = DataProcessingFacade.ToExpression(filter.ProcessFilterOptions, project, processId);

            // No step touches shared state, so each call builds an independent instance that can
            // be kept and read from any thread.
            return new QueryProcessFilterDefinition(objectId, processId, expression);
        }

        /// <summary>
        ///   Logs the specified item data to the specified log builder.
        /// </summary>
        /// <param name="builder">The log builder.</param>
        /// <returns>
        ///   The log builder; or <see langword="null"/> when <paramref name="builder"/> is <see langword="null"/>.
        /// </returns>
        protected override LogBuilder LogCore(LogBuilder<ProcessReaderParametersLogContext> builder) =>
            builder?.Value("Expression", Expression, item => item.ToExpressionString(builder.Context?.Parameters?.ObjectId, builder.FormatProvider));
    }
}
