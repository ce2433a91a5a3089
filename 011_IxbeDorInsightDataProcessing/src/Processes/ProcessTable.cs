/*
 * Base for the instance and step tables that binds a SqlTable to process metadata and builds the
 * columns both share. The constructor makes one column for each metadata dimension and then picks
 * five well-known ones out of that map. Derived classes add their own columns through
 * AttributesCore only after this constructor returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [DebuggerDisplay("{" + nameof(Table) + "." + nameof(Table.Name) + "}")]
    internal abstract class ProcessTable
    {
        // Common properties.
        public ProcessObjectMetadata Metadata { get; }

        public SqlTable Table { get; }
        public ITypedExpression<SqlColumn> InstanceId { get; }
        public ITypedExpression<SqlColumn> IsViolator { get; }
        public ITypedExpression<SqlColumn> IsFinished { get; }
        public ITypedExpression<SqlColumn> Created { get; }
        public ITypedExpression<SqlColumn> Changed { get; }
        public ITypedExpression<SqlColumn> Step { get; }

        public ReadOnlyDictionary<string, ITypedExpression<SqlColumn>> Properties { get; }
        protected IOrderedDictionary<string, ITypedExpression<SqlColumn>> AttributesCore { get; }
        public ReadOnlyOrderedDictionary<string, ITypedExpression<SqlColumn>> Attributes { get; }

        protected ProcessTable(SqlTable table, ProcessObjectMetadata metadata)
        {
            if (table is null) throw new ArgumentNullException(nameof(table));
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));

            Table = table;
            Metadata = metadata;

            InstanceId = Table.CreateColumn(ProcessMetadata.InstanceId);
            // Dimension keys must be distinct, because ToDictionary throws on a repeated key.
            // InstanceId is created separately and appears in Properties only if it is also a
            // dimension.
            var properties = Metadata.Dimensions.ToDictionary(
                item => item.Key, item => Table.CreateColumn(item));
            Properties = properties.AsReadOnly();

            // Each lookup throws KeyNotFoundException when the metadata lacks that dimension, so
            // every metadata object passed in must define all five of these keys.
            IsViolator = Properties[ProcessMetadata.IsViolator.Key];
            IsFinished = Properties[ProcessMetadata.IsFinished.Key];
            Created = Properties[ProcessMetadata.Created.Key];
            Changed = Properties[ProcessMetadata.Changed.Key];
            Step = Properties[ProcessMetadata.Step.Key];

            // The capacity is the larger of the two attribute counts, so either derived table fits
            // without regrowing. Attributes wraps this same instance, so entries a subclass adds
            // through AttributesCore show up in it.
            var value = new OrderedDictionary<string, ITypedExpression<SqlColumn>>(
                Math.Max(ProcessMetadata.InstanceAttributes.Count, ProcessMetadata.StepAttributes.Count));
            AttributesCore = value;
            Attributes = value.AsReadOnly();
        }
    }
}
