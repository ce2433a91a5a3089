/*
 * Extends the shared process table with five step-level columns: step name, key, previous step,
 * ordinal and previous time. Each is created on the same SqlTable from its metadata entry.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessStepsTable : ProcessTable
    {
        public ITypedExpression<SqlColumn> StepName { get; }
        public ITypedExpression<SqlColumn> Key { get; }
        public ITypedExpression<SqlColumn> PreviousStep { get; }
        public ITypedExpression<SqlColumn> Ordinal { get; }
        public ITypedExpression<SqlColumn> PreviousTime { get; }

        public ProcessStepsTable(SqlTable table, ProcessObjectMetadata metadata) : base(table, metadata)
        {
            StepName = Table.CreateColumn(ProcessMetadata.StepName);
            Key = Table.CreateColumn(ProcessMetadata.Key);
            PreviousStep = Table.CreateColumn(ProcessMetadata.PreviousStep);
            Ordinal = Table.CreateColumn(ProcessMetadata.Ordinal);
            PreviousTime = Table.CreateColumn(ProcessMetadata.PreviousTime);

            // Registers each column under its metadata key, starting from the empty map the base
            // class leaves. The order of these calls sets the order of Attributes, and Key is
            // stored under ProcessMetadata.Key.Key like every other entry.
            AttributesCore.Add(ProcessMetadata.StepName.Key, StepName);
            AttributesCore.Add(ProcessMetadata.Key.Key, Key);
            AttributesCore.Add(ProcessMetadata.PreviousStep.Key, PreviousStep);
            AttributesCore.Add(ProcessMetadata.Ordinal.Key, Ordinal);
            AttributesCore.Add(ProcessMetadata.PreviousTime.Key, PreviousTime);
        }
    }
}
