using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Defines result builder that outputs values from every row
    /// as cells in a row of a result table.
    /// </summary>
    /// <typeparam name="TModel">
    /// The type of objects that represent rows from a data set.
    /// The type must be a reference type.
    /// </typeparam>
    internal sealed class TranslationTableResultBuilder<TModel>
        : ResultBuilder<TModel, TModel>
        where TModel : class
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationTableResultBuilder{TModel}"/> class
        /// with the necessary data for to generate a translation query result.
        /// </summary>
        /// <param name="containers">
        /// A collection of container instances that holds objects needed in evaluation of expressions.
        /// </param>
        /// <param name="parameters">
        /// The parameters that define the query for which to calculate.
        /// </param>
        /// <param name="rows">
        /// A sequence of model objects that represent rows from a data set.
        /// </param>
        /// <param name="log">
        /// The optional destination for trace information about names and values 
        /// of variables used during calculation.
        /// </param>
        public TranslationTableResultBuilder(ModelContainers containers, ObjectQueryParameters parameters, RowContainer<TModel> rows, LogWriter log = null)
            : base(containers, parameters, rows, null, log)
        {
        }

        /// <summary>
        /// Performs the calculation logic of the query that was specified in the constructor.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token that can be used for telling the builder 
        /// to stop performing the calculation logic.
        /// </param>
        /// <returns>
        /// The result of performing the calculation logic of the query.
        /// </returns>
        protected override ResultTable CalculateCore(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each row of the table holds one cell per series, in the order of
            // Parameters.Serieses, and every cell carries the row's "Item Id" value as its key. A
            // row with no series still yields an empty result row.
            var result = new ResultTable
            {
                Rows =
                {
                    Select(cancellationToken)
                        .Select(row => new { row, id = Accessor.GetDimension(row, "Item Id") })
                        .Select(
                            b =>
                                new
                                {
                                    b,
                                    values = Parameters.Serieses
                                        .Select(series => new { series, dimension = series.Source.NameOrDefault("Name") })
                                        .Select(e => new { e, name = Accessor.GetDimension(b.row, e.dimension) })
                                        .Select(e => new { e, value = e.name is string && string.IsNullOrEmpty((string)e.name) ? null : e.name })
                                        .Select(e => new ResultCell(b.id, e.value))
                                })
                        .Select(
                            b =>
                                new ResultRow
                                {
                                    Values =
                                    {
                                        b.values
                                    }
                                })
                }
            };
            // The row sequence is enumerated while the Rows collection is filled, so the whole
            // calculation runs here and not lazily after return.
            return result;
        }

        /// <summary>
        /// Converts a sequence of rows to a specific sequence
        /// to use in generation of query results.
        /// </summary>
        /// <param name="rows">
        /// A sequence of model objects that represent rows from a data set.
        /// </param>
        /// <returns>
        /// A sequence object that will be used by the <see cref="ResultBuilder{TModel,TRow}.Select"/>
        /// method.
        /// </returns>
        protected override IEnumerable<TModel> Wrap(IEnumerable<TModel> rows)
        {
            // Rows pass through unchanged, because the model type itself serves as the row type of
            // the base builder.
            return rows;
        }

        /// <summary>
        /// Gets the model that represents the row.
        /// </summary>
        /// <param name="row">
        /// A row that was returned from the <see cref="ResultBuilder{TModel,TRow}.Wrap"/> method
        /// </param>
        /// <returns>
        /// The model that represents the row.
        /// </returns>
        protected override TModel GetModel(TModel row)
        {
            // GetModel is the identity for the same reason that Wrap passes rows through
            // unchanged.
            return row;
        }
    }
}
