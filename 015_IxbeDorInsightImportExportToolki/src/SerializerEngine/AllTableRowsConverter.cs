/*
 * A converter that lets every row through in both directions and asks to overwrite every table. It
 * limits only which tables are imported, matched by name ignoring case. Its members are virtual so
 * subclasses can narrow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    /// <summary>
    /// Transfers every row of the chosen tables (all tables when none are named) and replaces
    /// existing tables on import.
    /// </summary>
    public class AllTableRowsConverter : IImportExportConvertor
    {
        private readonly HashSet<string> _tableNames;

        public AllTableRowsConverter(IEnumerable<string> tableNames)
        {
            // Null means no filter, so every table is imported; an empty list means no table is.
            _tableNames = tableNames == null ? null : new HashSet<string>(tableNames, StringComparer.InvariantCultureIgnoreCase);
        }

        public virtual bool ImportTable(EntityTable table)
        {
            return _tableNames == null || _tableNames.Contains(table.TableName);
        }

        public virtual bool OverwriteTable(EntityTable table)
        {
            return true;
        }

        public virtual bool ImportRow(EntityTable table, object[] values)
        {
            return true;
        }

        public virtual bool ExportRow(EntityTable table, ReaderWrapper reader)
        {
            return true;
        }
    }
}
