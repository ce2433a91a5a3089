/*
 * Serializes one database table to an XML file and loads such a file back into a database. Export
 * writes a Table element holding a TableDescription (the column schema) and a TableContent (one
 * Row of FieldValue elements per record), formatting values by type so they parse back under the
 * invariant culture. Import reads the description into an EntityTable, lets the database structure
 * and an IImportExportConvertor adjust or reject it, creates the table, then streams rows into
 * batched inserts. Geometry columns take separate insert paths, and on Oracle rows are grouped by
 * which geometry values are present.
 */
#region References

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using Microsoft.SqlServer.Types;

#endregion

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    /// <summary>
    /// Keeps no per-table state between calls; each export or import opens its own file and reader,
    /// so one instance can process several tables in turn.
    /// </summary>
    internal sealed class TableSerializer
    {
        public static readonly string NullDBRepresentation = "NULL";

        #region Constants

        /// <summary>
        /// Element names that fix the file layout: Table contains TableDescription with Column
        /// children, then TableContent with Row children, and each Row holds one FieldValue per
        /// column in column order; import expects the same names and nesting.
        /// </summary>
        private const string TableElement = "Table";
        private const string TableDescriptionElement = "TableDescription";
        private const string ColumnElement = "Column";
        private const string TableContentElement = "TableContent";
        private const string RowElement = "Row";
        private const string FieldValueElement = "FieldValue";

        #endregion

        #region Constructors

        /// <summary>
        /// The database structure supplies the existence, name and type lookups used on both export
        /// and import.
        /// </summary>
        public TableSerializer(DatabaseStructure databaseStructure, IProcessingCallBack callBack)
        {
            _databaseStructure = databaseStructure;
            _callBack = callBack;
        }

        #endregion

        #region Export

        /// <summary>
        /// Writes the table to directory/&lt;name&gt;.xml and replaces any existing file; a table
        /// the database structure does not know is skipped silently. The optional conevertTable
        /// callback receives the entity table and the requested name and may return a different
        /// EntityTable, which then drives both the description and the row formatting. Any failure
        /// is logged and rethrown.
        /// </summary>
        public void ExportTable(string directory, string table, DBTableReaderWriter tableReader,
            IImportExportConvertor converter,
            Func<EntityTable, string, EntityTable> conevertTable = null)
        {
            try
            {
                if (!_databaseStructure.IsTableExist(table))
                    return;

                LogManager.GetLogger(typeof(TableSerializer)).Debug(string.Format("Exporting table '{0}'", table));
                // Path separators in the name become underscores, so 'dbo/Orders' is written as
                // 'dbo_Orders.xml'.
                var filenameWithoutSchema = table.Replace("\\", "_").Replace("/", "_");
                using (Stream fileStream = new FileStream(Path.Combine(directory,
                    filenameWithoutSchema + ".xml"), FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (var writer = new XmlTextWriter(fileStream, Encoding.UTF8))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement(TableElement);
                        var entityTable = _databaseStructure.GetTableEntity(table);
                        if (conevertTable != null)
                            entityTable = conevertTable(entityTable, table);
                        // The description comes before the content because import reads the schema
                        // first and uses it to convert every field value.
                        WriteTableDescription(writer, entityTable);
                        WriteTableContent(writer, entityTable, tableReader, converter);
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }
                    fileStream.Close();
                }
            }

            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(TableSerializer)).Error(string.Format("Couldn't export table '{0}'", table), ex);
                throw;
            }
        }

        /// <summary>
        /// Writes one Column element per entity column in list order; import rebuilds the columns
        /// in the same order and matches field values to them by position.
        /// </summary>
        private void WriteTableDescription(XmlTextWriter writer, EntityTable entityTable)
        {
            writer.WriteStartElement(TableDescriptionElement);
            writer.WriteAttributeString("name", _databaseStructure.RemoveOwnerFromTableName(entityTable.TableName));

            // Only string types get a size attribute; import sets Length only when that attribute
            // exists.
            var sizedArrayDBTypes = new[] { DbType.AnsiString, DbType.AnsiStringFixedLength, DbType.String, DbType.StringFixedLength };
            foreach (var entityColumn in entityTable.EntityColumns)
            {
                writer.WriteStartElement(ColumnElement);
                // Double quotes are stripped, so a quoted identifier such as "Order" is stored as
                // Order.
                writer.WriteAttributeString("name", entityColumn.ColumnName.Replace("\"", ""));
                // sqlType holds the structure's mapped type, while the size and udt checks use the
                // column's own DbType.
                var dbType = _databaseStructure.GetColumnType(entityColumn);
                writer.WriteAttributeEnum(SqlTypeAttribute, dbType);
                if (sizedArrayDBTypes.Contains(entityColumn.DbType))
                    writer.WriteAttributeInt(SizeAttribute, entityColumn.Length);
                if (entityColumn.DbType == DbType.Object)
                    writer.WriteAttributeString(UdtAttribute, entityColumn.UdtType);
                if (!string.IsNullOrEmpty(entityColumn.SpecialType))
                    writer.WriteAttributeString(SpecialTypeAttribute, entityColumn.SpecialType);

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// rowNumber is the table's full row count, taken before ExportRow filtering, so it can be
        /// larger than the number of Row elements written.
        /// </summary>
        private void WriteTableContent(XmlTextWriter writer, EntityTable table, DBTableReaderWriter tableReader, IImportExportConvertor converter)
        {
            writer.WriteStartElement(TableContentElement);
            var tableName = _databaseStructure.RemoveOwnerFromTableName(table.TableName);
            var count = tableReader.GetTableRowsCount(tableName);
            writer.WriteAttributeInt(RowNumberAttribute, count);
                        
            // The reader is disposed once all rows are written, before TableContent is closed.
            using (var reader = tableReader.ReadData(tableName, table))
                WriteTableContent(writer, reader, table, converter);
            writer.WriteEndElement();
        }

        private void WriteTableContent(XmlTextWriter writer, ReaderWrapper reader, EntityTable table, IImportExportConvertor converter)
        {
            // Each record is offered to the converter first; a false return leaves it out of the
            // file without stopping the loop.
            while (reader.DataReader.Read())
            {
                if (converter.ExportRow(table, reader))
                    WriteRow(writer, reader, table);
            }
        }

        /// <summary>
        /// Writes one FieldValue per reader field and matches field i to EntityColumns[i], so the
        /// reader's field order must follow the entity column order. Nulls become an empty element
        /// flagged isDBNull, non-empty byte arrays become Base64 in CDATA, and other values go
        /// through GetColumnElementValue.
        /// </summary>
        private void WriteRow(XmlTextWriter writer, ReaderWrapper reader, EntityTable table)
        {
            writer.WriteStartElement(RowElement);
            for (int i = 0; i < reader.DataReader.FieldCount; ++i)
            {
                if (reader.DataReader.IsDBNull(i))
                {
                    writer.WriteStartElement(FieldValueElement);
                    writer.WriteAttributeBool(IsDBNullAttribute, true);
                    writer.WriteEndElement();
                    continue;
                }

                var value = reader.DataReader.GetValue(i);

                // Base64 text is what ConvertValue decodes for Binary columns; CDATA keeps that
                // text intact.
                if (value is byte[] && ((byte[])value).Length > 0)
                {
                    writer.WriteStartElement(FieldValueElement);
                    writer.WriteCData(Convert.ToBase64String(((byte[])value)));
                    writer.WriteEndElement();
                    continue;
                }

                if (value is DateTime)
                {
                    // DateTime values are written as invariant-culture text, not ticks, because
                    // they are caught before GetColumnElementValue; ConvertValue parses that text
                    // back for DateTime columns. Fractional seconds follow the seconds only when present.
                    var datatime = ((DateTime)value).ToString("MM/dd/yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                    writer.WriteElementString(FieldValueElement, datatime);
                    continue;
                }

                var colValue = GetColumnElementValue(table.EntityColumns[i].DbType, value);
                writer.WriteElementString(FieldValueElement, colValue);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Produces text that ConvertValue can parse back, choosing the format first by the
        /// column's DbType and then by the runtime type of the value.
        /// </summary>
        private static string GetColumnElementValue(DbType fieldType, object value)
        {
            switch (fieldType)
            {
                // Booleans become 1 or 0, so true and the string "True" both yield "1"; sbyte,
                // decimal and short values already holding a number pass through as their own
                // text.
                case DbType.Boolean:
                    if (value is string)
                        return bool.Parse((string)value) ? "1" : "0";
                    if (value is sbyte)
                        return value.ToString();
                    if (value is decimal)
                        return value.ToString();
                    if (value is short)
                        return value.ToString();
                    return ((bool)value) ? "1" : "0";

                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                    // XmlConvert writes culture-independent text, so 1.5 is "1.5" even where the
                    // current culture uses a comma.
                    if (value is double)
                        return XmlConvert.ToString((double)value);
                    if (value is float)
                        return XmlConvert.ToString((float)value);
                    if (value is decimal)
                        return XmlConvert.ToString((decimal)value);
                    
                    // Other runtime types, such as an int 5 in a Decimal column, become invariant
                    // text ("5"), are parsed as a double and rewritten with XmlConvert ("5"); if
                    // the double parse fails, float.Parse is tried and any exception it raises
                    // propagates.
                    var originalValue = Convert.ToString(value, CultureInfo.InvariantCulture.NumberFormat);
                    double longDouble;
                    if (double.TryParse(originalValue, NumberStyles.Any, CultureInfo.InvariantCulture, out longDouble))
                        return XmlConvert.ToString(longDouble);
                    return XmlConvert.ToString(float.Parse(originalValue, CultureInfo.InvariantCulture));

                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                    // This path writes ticks rather than text, so a string such as "01/02/2020" is
                    // stored as its tick count; in practice it is only reached for non-DateTime
                    // values. A time span is written as its invariant text, which a time column reads.
                    if (value is string)
                        return DateTime.Parse((string)value, CultureInfo.InvariantCulture.DateTimeFormat).Ticks.ToString();
                    if (value is long)
                        return ((long)value).ToString(CultureInfo.InvariantCulture);
                    if (value is TimeSpan)
                        return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
                    return ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture);
                // Integers, strings, GUIDs and the rest are written with plain ToString;
                // ConvertValue parses Int32, Int16 and Guid back and leaves other types as text.
                default:
                    return value.ToString();
            }
        }

        #endregion

        #region Import

        /// <summary>
        /// Reads one exported file and loads it inside the given transaction. The name attribute in
        /// the file is used unless it is missing or forceNewName is set, in which case newTableName
        /// applies. If the convertor's ImportTable rejects the table, its content is not read and
        /// no table is created.
        /// </summary>
        public void ImportTable(IDbTransaction transaction, string sourceFile, string newTableName, IImportExportConvertor tableConvertor,
            DBTableReaderWriter tableWriter, IProcessingCallBack callBack, bool forceNewName = false)
        {
            LogManager.GetLogger(typeof(TableSerializer)).DebugFormat("Importing {0} table", newTableName);
            using (var fileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
            using (var reader = new XmlTextReader(fileStream))
            {
                // Prohibit makes the reader reject a file that contains a DTD instead of
                // processing it.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.ReadStartElement(TableElement);
                var table = ReadTableDescription(reader, newTableName, forceNewName);
                // The structure may adapt the table that was read, and the convertor sees the
                // adapted version.
                table = _databaseStructure.ConvertTable(table);
                if (tableConvertor.ImportTable(table))
                {
                    ImportTableContent(reader, transaction, table, tableConvertor, tableWriter, callBack);
                    // The closing Table tag is consumed only when present, so its absence does not
                    // throw here.
                    if (reader.CanReadEndElement(TableElement))
                        reader.ReadEndElement();
                }
                else
                {
                    LogManager.GetLogger(typeof(TableSerializer)).DebugFormat("Ignore importing {0} table", newTableName);
                }
            }
        }

        /// <summary>
        /// Builds an EntityTable from the TableDescription element. It runs while the reader is on
        /// the TableDescription start tag, so the name attribute is read from that element before
        /// ReadStartElement moves past it.
        /// </summary>
        private EntityTable ReadTableDescription(XmlTextReader reader, string newTableName, bool forceNewName = false)
        {
            var name = reader.MoveToAttribute("name") ? reader.GetAttribute("name") : newTableName;
          
            if (forceNewName)
            {
                name = newTableName;
            }

            // The name passes through the structure's GetTableName, and each column's name and
            // type pass through GetColumnName and GetColumnType, so the imported schema can differ
            // from the exported one.
            name = _databaseStructure.GetTableName(name);
            reader.ReadStartElement(TableDescriptionElement);
            var entityTable = new EntityTable(name, name);
            while (reader.CanReadElement(ColumnElement))
            {
                var columnName = reader.GetAttribute("name");
                var newColumnName = _databaseStructure.GetColumnName(name, columnName);
                var columnType = reader.ReadAttributeEnum<DbType>(SqlTypeAttribute);
                columnType = _databaseStructure.GetColumnType(name, newColumnName, columnType);
                var entityColumn = new EntityColumn(entityTable, newColumnName, columnType, newColumnName);
                // size, udt and specialType are optional and set only when present, mirroring what
                // WriteTableDescription emits.
                if (reader.MoveToAttribute(SizeAttribute))
                    entityColumn.Length = reader.ReadAttributeInt(SizeAttribute);
                if (reader.MoveToAttribute(UdtAttribute))
                    entityColumn.UdtType = reader.GetAttribute(UdtAttribute);
                if (reader.MoveToAttribute(SpecialTypeAttribute))
                    entityColumn.SpecialType = reader.GetAttribute(SpecialTypeAttribute);
                // Consumes the Column element, which has no content, so the loop test sees the
                // next sibling.
                reader.ReadStartElement(ColumnElement);
            }
            // Closes TableDescription and leaves the reader at TableContent.
            reader.ReadEndElement();
            return entityTable;
        }

        /// <summary>
        /// Case-insensitive test for any column whose UDT name is geometry; the result picks the
        /// insert path in ImportTableContent.
        /// </summary>
        private bool HasGeometry(EntityTable table)
        {
            return table.EntityColumns.Any(entityColumn => entityColumn.UdtType != null && (string.Compare(entityColumn.UdtType, "geometry", StringComparison.InvariantCultureIgnoreCase) == 0));
        }

        /// <summary>
        /// Creates the target table, overwriting it when the convertor's OverwriteTable returns
        /// true, then inserts every Row. Three paths exist: one insert statement per row with
        /// geometry text turned into binary, a mask-grouped fast insert for Oracle tables with
        /// geometry, and batched fast inserts for everything else.
        /// </summary>
        internal void ImportTableContent(XmlTextReader reader, IDbTransaction transaction, EntityTable table, IImportExportConvertor tableConvertor,
            DBTableReaderWriter tableWriter, IProcessingCallBack callBack)
        {
            tableWriter.CreateTable(table, transaction, tableConvertor.OverwriteTable(table));

            reader.ReadStartElement(TableContentElement);
            var hasGeometry = HasGeometry(table);

            // This path builds a fresh SqlInsert for every row, listing all columns and adding one
            // value per field in column order.
            if (hasGeometry && !useFastInsertForGeometry)
            {
                while (reader.CanReadElement(RowElement))
                {
                    reader.ReadStartElement(RowElement);
                    var rowValues = ReadRowValues(reader, table.EntityColumns);
                    if (reader.CanReadEndElement(RowElement))
                        reader.ReadEndElement();

                    var insert = new SqlInsert(_databaseStructure.GetTableName(table.TableName));

                    foreach (var column in table.EntityColumns)
                    {
                        string name = _databaseStructure.GetColumnName(column);
                        insert.AddColumn(name);
                    }

                    for (var index = 0; index < rowValues.Length; index++)
                    {
                        // A geometry value is well-known text; non-empty text is converted to
                        // binary and passed as parameter p<index> through Geometry_FromBinary,
                        // while DBNull (which gives empty text) or an empty result inserts NULL.
                        if (table.EntityColumns[index].UdtType != null && string.Compare(table.EntityColumns[index].UdtType, "geometry") == 0)
                        {
                            var value = rowValues[index].ToString();
                            var buffer = new byte[0];
                            if (!string.IsNullOrEmpty(value))
                                buffer = GetGeometryBytes(value);

                            if (buffer.Length == 0)
                                insert.Values.Add(SqlConstant.Null);
                            else
                            {
                                var paramName = string.Format("p{0}", index);
                                insert.Values.Add(new SqlFunction("Geometry_FromBinary", new SqlParam(paramName, buffer)));
                            }
                        }
                        else
                        {
                            insert.Values.Add(new SqlConstant(rowValues[index]));
                        }
                    }
                    tableWriter.InsertData(insert, transaction);
                }

                reader.ReadEndElement();
            }
            else if (hasGeometry && tableWriter.ConnectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                ImportOracleGeoData(reader, transaction, table, tableConvertor, tableWriter, 4096, callBack);
            }
            else
            {
                // Rows accepted by ImportRow accumulate in one SqlFastInsert, which is sent and
                // cleared every 4096 rows; 10000 rows go out as 4096, 4096 and a final 1808.
                var rowsInChunk = 0;
                var insert = GenerateFastInsertCommand(table);

                while (reader.CanReadElement(RowElement))
                {
                    // On cancellation the loop stops at the next row boundary; rows buffered since
                    // the last flush are not sent, and the TableContent end tag is not consumed.
                    if (callBack.Cancelled)
                        break;
                
                    reader.ReadStartElement(RowElement);
                    var values = ReadRowValues(reader, table.EntityColumns);

                    if (tableConvertor.ImportRow(table, values))
                    {
                        insert.AddRow(values);

                        ++rowsInChunk;
                        if (rowsInChunk >= 4096)
                        {
                            tableWriter.InsertData(insert, transaction);
                            insert.ClearAllValues();
                            rowsInChunk = 0;
                        }
                    }

                    // Every row, accepted or not, has its values and end tag consumed, so the
                    // reader reaches the next Row.
                    if (reader.CanReadEndElement(RowElement))
                        reader.ReadEndElement();
                }

                if (!callBack.Cancelled)
                {
                    reader.ReadEndElement();
                    // The final flush sends whatever remains of the last partial batch.
                    tableWriter.InsertData(insert, transaction);
                }
            }
        }

        /// <summary>
        /// Groups Oracle rows by a mask of which geometry columns hold text; each mask has its own
        /// insert that lists only the geometry columns whose bit is set. With n geometry columns
        /// there are 2^n prepared inserts, so two columns give inserts for masks 0 to 3. Each group
        /// is flushed when it reaches chunkSize rows, and every non-empty group is flushed at the
        /// end unless the import was cancelled.
        /// </summary>
        private void ImportOracleGeoData(XmlTextReader reader, IDbTransaction transaction, EntityTable table, IImportExportConvertor tableConvertor,
            DBTableReaderWriter tableWriter, int chunkSize, IProcessingCallBack callBack)
        {
            var geoColumnIndices = new HashSet<int>();
            // Collects the ColumnIndex of each geometry column; GetMask uses these to index the
            // row values.
            geoColumnIndices.AddRange(
                table.EntityColumns.Where(
                    c =>
                        c.UdtType != null &&
                        String.Equals(c.UdtType, "geometry", StringComparison.InvariantCultureIgnoreCase))
                    .Select((c, i) => c.ColumnIndex));
            var chunkCount = (int)Math.Pow(2, geoColumnIndices.Count);
            var inserts = new Dictionary<int, SqlFastInsert>(chunkCount);
            for (int i = 0; i < chunkCount; ++i)
                inserts[i] = GenerateFastInsertCommand(table, i);

            while (reader.CanReadElement(RowElement))
            {
                if (callBack.Cancelled)
                    break;

                reader.ReadStartElement(RowElement);
                var values = ReadRowValues(reader, table.EntityColumns);

                if (tableConvertor.ImportRow(table, values))
                {
                    int mask = GetMask(geoColumnIndices, values);

                    // Drops the geometry values whose bit is clear, so the value array lines up
                    // with the column list for that mask.
                    var chunkValues = GetInsertValues(values, mask, inserts[mask].Columns.Count, table);

                    inserts[mask].AddRow(chunkValues);
                    if (inserts[mask].RowsCount >= chunkSize)
                    {
                        tableWriter.InsertData(inserts[mask], transaction);
                        inserts[mask].ClearAllValues();
                    }
                }

                if (reader.CanReadEndElement(RowElement))
                    reader.ReadEndElement();
            }

            // Cancellation leaves the pending rows of every group unsent and the TableContent end
            // tag unread.
            if (!callBack.Cancelled)
            {
                reader.ReadEndElement();

                for (int i = 0; i < chunkCount; ++i)
                    if (inserts[i].RowsCount > 0)
                        tableWriter.InsertData(inserts[i], transaction);
            }
        }

        /// <summary>
        /// Copies a row into an array of length len and skips geometry columns whose bit in mask is
        /// clear, with bits assigned to geometry columns in table order starting at 1. With columns
        /// [Id, GeomA, Name, GeomB] and mask 2, GeomA (bit 1) is skipped and GeomB (bit 2) is kept,
        /// giving [Id, Name, GeomB].
        /// </summary>
        private object[] GetInsertValues(object[] values, int mask, int len, EntityTable table)
        {
            var insValues = new object[len];
            var geoMask = 1;
            var index = 0;
            for (var i = 0; i < table.EntityColumns.Count; ++i)
            {
                var column = table.EntityColumns[i];
                if (column.UdtType != null &&
                    String.Equals(column.UdtType, "geometry", StringComparison.InvariantCultureIgnoreCase))
                {
                    var maskValue = geoMask;
                    geoMask <<= 1;
                    if ((mask & maskValue) == 0)
                        continue;
                }

                insValues[index++] = values[i];
            }

            return insValues;
        }

        /// <summary>
        /// Sets a geometry column's bit when its row value is a string that is not null, empty or
        /// whitespace; DBNull and non-string values leave the bit clear. Bits are handed out in the
        /// set's enumeration order, starting at 1, so values "POINT(1 2)" and "" give mask 1.
        /// </summary>
        private int GetMask(HashSet<int> geomColumns, object[] values)
        {
            int result = 0;
            var geoMask = 1;
            foreach (int geomInd in geomColumns)
            {
                if (!String.IsNullOrWhiteSpace(values[geomInd] as string)) result |= geoMask;
                geoMask <<= 1;
            }
            return result;
        }

        /// <summary>
        /// Parses well-known text with SRID 0 and returns the geometry's well-known binary bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetGeometryBytes(string s)
        {
            return SqlGeometry.STGeomFromText(new SqlChars((SqlString)s), 0).STAsBinary().Buffer;
        }

        /// <summary>
        /// Reads consecutive FieldValue elements and converts each one with the column at the same
        /// position, so the k-th value is parsed with the type of columns[k]. An element flagged
        /// isDBNull yields DBNull.Value without conversion but still advances the column position.
        /// </summary>
        private object[] ReadRowValues(XmlTextReader reader, IList<EntityColumn> columns) 
        {
            int index = 0;
            List<object> values = new List<object>(columns.Count);

            while (reader.CanReadElement(FieldValueElement))
            {
                if (reader.MoveToAttribute(IsDBNullAttribute) && reader.ReadAttributeBool(IsDBNullAttribute))
                {
                    values.Add(DBNull.Value);
                    reader.ReadStartElement(FieldValueElement);
                    index++;
                    continue;
                }

                reader.ReadStartElement(FieldValueElement);

                // After the start tag the reader is on the field's text, which includes CDATA
                // holding Base64. A non-empty value means a text node was reached, so Read moves
                // on to the end tag; empty content leaves the reader where it is.
                var value = reader.Value;
                if (value.ToString() != string.Empty)
                    reader.Read();
                
                // Empty text is still converted: Binary and Guid columns turn it into DBNull, a
                // Double column throws, and most other types keep the empty string.
                values.Add(ConvertValue(value, columns[index++]));

                if (reader.CanReadEndElement(FieldValueElement))
                    reader.ReadEndElement();
            }

            return values.ToArray();
        }

        /// <summary>
        /// Prepares a fast insert that lists every column in table order with the structure's name
        /// and type, and copies each column's UDT name onto its column info.
        /// </summary>
        private SqlFastInsert GenerateFastInsertCommand(EntityTable table)
        {
            var insert = new SqlFastInsert(_databaseStructure.GetTableName(table.TableName), false);
            foreach (var column in table.EntityColumns)
            {
                var name = _databaseStructure.GetColumnName(column);
                var type = _databaseStructure.GetColumnType(column);
                var colInfo = insert.AddColumn(name, type);
                colInfo.UdtType = column.UdtType;
            }
            return insert;
        }

        /// <summary>
        /// Works like the full version, but a geometry column is listed only when its bit in mask
        /// is set, using the same bit order as GetInsertValues.
        /// </summary>
        private SqlFastInsert GenerateFastInsertCommand(EntityTable table, int mask)
        {
            var insert = new SqlFastInsert(_databaseStructure.GetTableName(table.TableName), false);
            var geoMask = 1;
            foreach (var column in table.EntityColumns)
            {
                if (column.UdtType != null &&
                    String.Equals(column.UdtType, "geometry", StringComparison.InvariantCultureIgnoreCase))
                {
                    var maskValue = geoMask;
                    geoMask <<= 1;
                    if ((mask & maskValue) == 0)
                        continue;

                }

                var name = _databaseStructure.GetColumnName(column);
                var type = _databaseStructure.GetColumnType(column);
                var colInfo = insert.AddColumn(name, type);
                colInfo.UdtType = column.UdtType;
            }
            return insert;
        }

        /// <summary>
        /// Turns field text read from the XML into the value type the target column expects, using
        /// the structure's mapped type rather than the column's own DbType. Any exception is logged
        /// with the value and rethrown.
        /// </summary>
        private object ConvertValue(object value, EntityColumn column)
        {
            try
            {
                var result = value;

                // Binary decodes Base64. Guid maps empty text to DBNull and otherwise parses it.
                // DateTime, Int32, Int16 and Boolean parse non-empty text under the invariant
                // culture. String is kept, Double is converted, and Currency or Decimal is parsed.
                // Any other type, such as Int64 or Date, is returned unchanged as text.
                var dbType = _databaseStructure.GetColumnType(column);

                // Empty text becomes DBNull, and so does text that fails to decode, which is
                // logged first.
                if (dbType == DbType.Binary)
                {
                    if (value == null || value.ToString() == string.Empty || value == DBNull.Value)
                    {
                        result = DBNull.Value;
                    }
                    else
                    {
                        try
                        {
                            result = Convert.FromBase64String(value.ToString());
                        }
                        catch (FormatException ex)
                        {
                            LogManager.GetLogger(typeof (TableSerializer)).Error(string.Format("Cant convert value '{0}'. Value should be null.", value), ex);
                            result = DBNull.Value;
                        }
                    }
                }
                else if (dbType == DbType.Guid && (value == null || value.ToString() == string.Empty))
                    result = DBNull.Value;
                else if (dbType == DbType.Guid)
                    result = new Guid(value.ToString());
                else if (dbType == DbType.DateTime && value != null && value.ToString() != string.Empty)
                    result = DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture.DateTimeFormat);
                else if (dbType == DbType.Int32 && value != null && value.ToString() != string.Empty)
                    result = Convert.ToInt32(result, CultureInfo.InvariantCulture.NumberFormat);
                else if (dbType == DbType.Int16 && value != null && value.ToString() != string.Empty)
                    result = Convert.ToInt16(result, CultureInfo.InvariantCulture.NumberFormat);
                else if (dbType == DbType.Boolean && value != null && value.ToString() != string.Empty)
                {
                    // Accepts the 1 or 0 written on export as well as True or False text; anything
                    // else makes bool.Parse throw.
                    if (value.ToString() == "0")
                        result = false;
                    else if (value.ToString() == "1")
                        result = true;
                    else
                        result = bool.Parse(value.ToString());
                }
                else if (dbType == DbType.String)
                {
                    // Nothing to do here
                }
                else if (dbType == DbType.Double)
                {
                    result = Convert.ToDouble(result, CultureInfo.InvariantCulture.NumberFormat);
                }
                else if (dbType == DbType.Currency || dbType == DbType.Decimal)
                {
                    decimal decimalValue;

                    // NumberStyles.Any accepts signs, thousands separators, exponents and the
                    // invariant currency symbol, so "1,234.50" becomes 1234.50m; text that still
                    // fails raises ArgumentException, which the outer catch logs and rethrows.
                    if (decimal.TryParse(result.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimalValue))
                    {
                        result = decimalValue;
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Cant convert value '{0}'", value));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(TableSerializer)).Error(string.Format("Cant convert value '{0}'", value), ex);
                throw;
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Attribute names used on the Column, TableContent and FieldValue elements; export and
        /// import share them, so changing one stops import from reading files already exported.
        /// </summary>
        private const string SqlTypeAttribute = "sqlType";
        private const string RowNumberAttribute = "rowNumber";
        private const string IsDBNullAttribute = "isDBNull";
        private const string SizeAttribute = "size";
        private const string UdtAttribute = "udt";
        private const string SpecialTypeAttribute = "specialType";

        #endregion

        #region Fields

        private readonly DatabaseStructure _databaseStructure;
        private readonly IProcessingCallBack _callBack;
        /// <summary>
        /// When true, geometry tables go through the batched fast-insert paths; when false, they
        /// use the per-row SqlInsert path.
        /// </summary>
        private bool useFastInsertForGeometry = true;

        #endregion
    }
}
