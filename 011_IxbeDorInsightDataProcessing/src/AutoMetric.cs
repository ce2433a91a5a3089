/*
 * Builds an event-kind metric straight from a record document, a chosen field and an aggregation,
 * with no metric data stored to the database. Create turns each record item into a metric
 * dimension and links each pair in one mapping source, so the mapping carries record columns into
 * metric columns. The aggregated field also gets an extra Value dimension, and the record's time
 * field, when set, is marked Time. The constructor is private and rejects a null mapping, so in
 * this code instances come from Create.
 */
using System;
using System.Diagnostics;

using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    [DebuggerDisplay("Name: {Name}, Field: {Value?.Id}, Aggregation: {Aggregation}")]
    internal sealed class AutoMetric : Metric, IDBMappingDocument
    {
        private AutoMetric(DBMapping mapping)
        {
            if (mapping is null) throw new ArgumentNullException(nameof(mapping));

            this.DBMapping = mapping;
        }

        public EStatementType Aggregation { get; private set; }

        public AggregationType AggregationType { get; private set; }

        public AggregationKind AggregationKind { get; private set; }

        public RecordDocument Source { get; private set; }

        public DimensionItem Value { get; private set; }

        public DimensionItem Time { get; private set; }

        /// <summary>
        /// Always reads true, and assignments are ignored.
        /// </summary>
        public bool RebuildIndexes { get => true; set { } }

        public override EKPIKind MetricKind => EKPIKind.Event;

        public override bool StoreDataToDatabase => false;

        public EEventSavingMode SaveEventToRepository => EEventSavingMode.Save;

        public override string TimeDimensionId { get; set; }

        public static AutoMetric Create(AutoMetricReference reference, SolutionConfiguration deploySource)
        {
            // The discards only run the null checks before any work starts.
            _ = reference ?? throw new ArgumentNullException(nameof(reference));
            _ = reference.Document ?? throw new ArgumentException($"{nameof(reference)}.{nameof(reference.Document)} == null", nameof(reference));
            _ = deploySource ?? throw new ArgumentNullException(nameof(deploySource));

            var doc = reference.Document;

            var mapping = new DBMapping();

            var source = new DBMappingSource<RecordDocument>
            {
                SourceDocument = doc.AsReference(),
                Configuration = (doc.IsOnDemand()) ? null : deploySource
            };

            var dimensions = new DimensionItemCollection();

            void AddDimension(DimensionItem recordDimension, MetricDimensionItem metricDimension)
            {
                dimensions.Add(metricDimension);

                var link = new MappingSourceLink(recordDimension.Id, metricDimension.Id);
                source.Links.Add(link);
            };

            // For example, FieldId "amount" with an aggregation printing as "Sum" yields
            // "amount_Sum", which keeps the value dimension apart from the plain copy of the same
            // field.
            string valueDimensionId = $"{reference.FieldId}_{reference.Aggregation}";
            foreach (var d in doc.Items)
            {
                // The matched field gets two dimensions: this value copy under the new id, and
                // below, its ordinary copy. Both link from the same record dimension.
                if (d.Id == reference.FieldId)
                {
                    var md = new MetricDimensionItem(d)
                    {
                        Id = valueDimensionId,
                        Purpose = DimensionPurpose.Value
                    };

                    AddDimension(d, md);
                }

                // Time is chosen only when the document names a non-empty time dimension and this
                // item has that id.
                DimensionPurpose purpose = (string.IsNullOrEmpty(doc.TimeDimensionId) == false && d.Id == doc.TimeDimensionId)
                    ? DimensionPurpose.Time
                    : DimensionPurpose.Dimension;

                var mmd = new MetricDimensionItem(d)
                {
                    Purpose = purpose
                };

                AddDimension(d, mmd);
            }

            mapping.RootSources.Add(source);

            var result = new AutoMetric(mapping)
            {
                Id = Guid.NewGuid(),
                Source = doc,
                Name = doc.Name,
                Aggregation = reference.Aggregation.ToStatementType(),
                AggregationType = reference.Aggregation,
                AggregationKind = reference.Aggregation.ToAggregationKind(),
                Dimensions = dimensions,
                Value = dimensions[valueDimensionId],
                Time = (string.IsNullOrEmpty(doc.TimeDimensionId) == false) ? dimensions[doc.TimeDimensionId] : null,
                TimeDimensionId = doc.TimeDimensionId
            };

            return result;
        }

        #region IDBMappingDocument

        public DataDefs.DocumentModels.DBMappings.DBMapping DBMapping { get; set; }

        bool IDBMappingDocument.IsInsertSelectQuery => false;

        /// <summary>
        /// Always reads false, and the setter discards its value.
        /// </summary>
        bool IDBMappingDocument.IsDirectQuery
        {
            [DebuggerStepThrough] get => false;
            set { }
        }

        #endregion
    }
}
