/*
 * Metadata for a process: besides the common fields, it resolves the fixed process columns by
 * their ProcessMetadata keys and names the table that holds the steps.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ProcessObjectMetadata : ObjectMetadata
    {
        /// <summary>
        /// Time is the Created field. Single throws if that field is missing or appears twice, so
        /// every process field list must contain it exactly once.
        /// </summary>
        public ProcessObjectMetadata(ObjectId objectId, string dbname, string stepsDbName,
            IEnumerable<DimensionMetadata> fields)
            : base(objectId, dbname, false, fields, items => items.Single(item => item.Key == ProcessMetadata.Created.Key))
        {
            if (string.IsNullOrEmpty(stepsDbName))
                throw new System.ArgumentNullException(nameof(stepsDbName));

            this.StepsDbName = stepsDbName;
            // Each key comes from ProcessMetadata and is looked up among the process fields.
            this.IsViolator = this.Fields[ProcessMetadata.IsViolator.Key];
            this.IsFinished = this.Fields[ProcessMetadata.IsFinished.Key];
            this.Created = this.Fields[ProcessMetadata.Created.Key];
            this.Changed = this.Fields[ProcessMetadata.Changed.Key];
            this.Step = this.Fields[ProcessMetadata.Step.Key];
            // Step time is not a separate column; it is the Changed field.
            this.StepTime = this.Changed;
        }

        public string StepsDbName { get; }
        public DimensionMetadata StepTime { get; }
        public DimensionMetadata IsViolator { get; }
        public DimensionMetadata IsFinished { get; }
        public DimensionMetadata Created { get; }
        public DimensionMetadata Changed { get; }
        public DimensionMetadata Step { get; }
    }
}
