/*
 * Buffers process-step rows for bulk insertion, defaulting to Process.StepDBName as the table. The
 * constructor defines six metadata columns, instance id, step name, key, previous step, ordinal
 * and previous time, then one column per process item with its position remembered; AddStep builds
 * a row in that column order, reading the metadata from the step's attributes, and passes it to
 * the base class's AddRowValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing.Processes;


namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
    internal sealed class FastProcessStateSaver : Storage.BaseDBItemsSaver
    {
        public FastProcessStateSaver(Process process, ConnectionInformation connectionInformation,
            Storage.DBItemsSaver saver = null, IDbConnection connection = null, string tableName = null,
            bool temporary = false) : base(connectionInformation, connection, saver)
        {
            // The table name and column layout below depend on the process.
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            Process = process;
            PropertyIndexes = new Dictionary<string, int>(Process.Items.Count);
            _insertQuery = new DBCore.SQLLayer.FastInsert(string.IsNullOrEmpty(tableName) ? Process.StepDBName : tableName, false);
            _insertQuery.Table.IsLocalTemporaryTable = temporary;

            Action<string, Common.ETypeKind> addColumn = delegate(string name, Common.ETypeKind type)
            {
                _insertQuery.AddColumn(name, TypeConversion.ConvertToDbType(type));
            };

            Action<ProcessAttributeItem> add = delegate (ProcessAttributeItem a)
            {
                addColumn(a.DbName,a.Type.Kind);
            };
            
            add(ProcessMetadata.InstanceId);
            add(ProcessMetadata.StepName);
            add(ProcessMetadata.Key);
            add(ProcessMetadata.PreviousStep);
            add(ProcessMetadata.Ordinal);
            add(ProcessMetadata.PreviousTime);

            // Here item columns begin at 6, right after the six metadata columns.
            int index = _insertQuery.Columns.Count;

            foreach (var item in Process.Items)
            {
                // Duplicate item ids throw from Dictionary.Add.
                PropertyIndexes.Add(item.Id, index);
                addColumn(item.DBName, item.Type);
                index++;
            }
        }

        private Process Process { get; set; }
        private IDictionary<string, int> PropertyIndexes { get; set; }

        public void AddStep(ProcessStepItem step)
        {
            if (step == null)
                throw new ArgumentNullException(nameof(step));

            // Array size covers every column; item columns the step has no property for remain
            // null.
            var values = new object[_insertQuery.Columns.Count];

            int index = -1;

            // Slots 0 to 5 must follow the metadata column order the constructor defined.
            values[++index] = step.InstanceId;
            values[++index] = step.Attributes[ProcessMetadata.StepName.Key];
            values[++index] = step.Attributes[ProcessMetadata.Key.Key];
            values[++index] = step.Attributes[ProcessMetadata.PreviousStep.Key];
            values[++index] = step.Attributes[ProcessMetadata.Ordinal.Key];
            values[++index] = step.Attributes[ProcessMetadata.PreviousTime.Key];

            // Joins step properties to the item positions by key, so with an item at index 6 its
            // property value goes to values[6], and properties with no column are skipped.
            foreach (var joinedRow in step.Properties.Join(PropertyIndexes, property => property.Key, propertyIndex => propertyIndex.Key, (property, propertyIndex) => new { Index = propertyIndex.Value, property.Value }))
            {
                values[joinedRow.Index] = joinedRow.Value;
            }

            AddRowValue(values);
        }
    }
}
