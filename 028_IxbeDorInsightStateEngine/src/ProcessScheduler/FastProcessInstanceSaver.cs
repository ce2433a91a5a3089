/*
 * Buffers process-instance rows for bulk insertion: the constructor lays out a FastInsert with
 * five fixed metadata columns followed by one column per process item and records each item id's
 * column position, and Add fills an object array in that same order and passes it to the base
 * class's AddRowValue. The target table is Process.DBName unless a non-empty tableName is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing.Processes;


namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
    internal sealed class FastProcessInstanceSaver : Storage.BaseDBItemsSaver
    {
        public FastProcessInstanceSaver(Process process, ConnectionInformation connectionInformation, Storage.DBItemsSaver manager, IDbConnection connection, string tableName = null,bool temporary = false)
            : base(connectionInformation, connection, manager)
        {
            Process = process;
            ConnectionInformation = connectionInformation;
            PropertyIndexes = new Dictionary<string, int>();
            _insertQuery = new DBCore.SQLLayer.FastInsert(string.IsNullOrEmpty(tableName) ? Process.DBName : tableName, false);
            _insertQuery.Table.IsLocalTemporaryTable = temporary;

            Action<string, ETypeKind> addColumn = delegate(string name, ETypeKind type)
            {
                _insertQuery.AddColumn(name, TypeConversion.ConvertToDbType(type));
            };

            Action<ProcessAttributeItem> add = delegate (ProcessAttributeItem a)
            {
                addColumn(a.DbName, a.Type.Kind);
            };

            add(ProcessMetadata.InstanceId);
            add(ProcessMetadata.Ordinal);
            add(ProcessMetadata.IsReopened);
            add(ProcessMetadata.FullPath);
            add(ProcessMetadata.CollapsedPath);

            // Item columns start after the five metadata columns, so with items A and B, A maps to
            // 5 and B to 6.
            int index = _insertQuery.Columns.Count;

            foreach (var property in process.Items)
            {
                // A repeated item id makes Dictionary.Add throw ArgumentException.
                PropertyIndexes.Add(property.Id, index);
                addColumn(property.DBName, property.Type);
                index++;
            }
        }

        private Process Process { get; set; }
        private IDictionary<string, int> PropertyIndexes { get; set; }
        private ConnectionInformation ConnectionInformation { get; set; }

        public void Add(ProcessInstanceItem instance, bool isNew)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            // Item columns with no matching instance property stay null.
            var values = new object[_insertQuery.Columns.Count];

            // Pre-incrementing from -1 fills slots 0 to 4, which must follow the metadata column
            // order set in the constructor.
            int index = -1;
            values[++index] = instance.InstanceId;
            values[++index] = instance.StepOrdinal.Value;
            values[++index] = instance.IsReopened.Value;
            values[++index] = instance.FullPath.Value;
            values[++index] = instance.CollapsedPath.Value;

            // An inner join on property key, so instance properties with no item column are
            // dropped and each kept value lands at its mapped index.
            foreach (var joinedRow in instance.Properties.Join(PropertyIndexes, property => property.Key, propertyIndex => propertyIndex.Key, (property, propertyIndex) => new { Index = propertyIndex.Value, property.Value }))
            {
                values[joinedRow.Index] = joinedRow.Value;
            }

            AddRowValue(values);
        }
    }
}
