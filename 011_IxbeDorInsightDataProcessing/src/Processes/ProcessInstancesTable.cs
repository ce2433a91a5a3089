/*
 * Extends the shared process table with four instance-level columns: an ordinal, a reopened flag,
 * and full and collapsed paths. Each is created on the same SqlTable from its metadata entry. The
 * base leaves the attribute map empty, so the Add calls below fill it, and their order is the
 * order in which Attributes lists them.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessInstancesTable : ProcessTable
    {
        public ITypedExpression<SqlColumn> Ordinal { get; }
        public ITypedExpression<SqlColumn> IsReopened { get; }
        public ITypedExpression<SqlColumn> FullPath { get; }
        public ITypedExpression<SqlColumn> CollapsedPath { get; }

        public ProcessInstancesTable(SqlTable table, ProcessObjectMetadata metadata) : base(table, metadata)
        {
            Ordinal = Table.CreateColumn(ProcessMetadata.Ordinal);
            IsReopened = Table.CreateColumn(ProcessMetadata.IsReopened);
            FullPath = Table.CreateColumn(ProcessMetadata.FullPath);
            CollapsedPath = Table.CreateColumn(ProcessMetadata.CollapsedPath);

            AttributesCore.Add(ProcessMetadata.Ordinal.Key, Ordinal);
            AttributesCore.Add(ProcessMetadata.IsReopened.Key, IsReopened);
            AttributesCore.Add(ProcessMetadata.FullPath.Key, FullPath);
            AttributesCore.Add(ProcessMetadata.CollapsedPath.Key, CollapsedPath);
        }
    }
}
