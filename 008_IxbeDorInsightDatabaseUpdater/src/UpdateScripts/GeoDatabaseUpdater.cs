/*
 * Copies geo-location settings from an admin SETTINGS table into each project's metadata
 * properties, then turns those properties into a saved GeoDatabase document.
 * SetGeoSettingsForProject writes the properties, and CreateOrUpdateDatabaseDocument later reads
 * them back inside a meta transaction, where any missing property falls back to a built-in
 * default. When geo is enabled, it also copies five geo tables from the geo database into the
 * project's data database, found through the SolutionConfigDocument and then its DataSource
 * document. It then saves the document and deletes the properties, so the settings end up only in
 * the document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using log4net;
using Microsoft.SqlServer.Types;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    internal class GeoDatabaseUpdater
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(BaseScriptsContainer));

        /// <summary>
        /// These property names are used three ways: as keys read from the admin SETTINGS table, as
        /// keys written to and read from project properties, and as the keys DeleteGeoSettings
        /// removes.
        /// </summary>
        private const string UseGeoDbPropertyName = "UseGeoDB";
        private const string GeoConnectionStringPropertyName = "GeoConnectionString";
        private const string GeoDbTypePropertyName = "GeoDbType";
        private const string GeoDbProviderPropertyName = "GeoDbProvider";

        private const string SETTINGS_DB_TABLE = "SETTINGS";
        private static readonly string[] SETTINGS_DB_TABLE_COLUMNS = { "SETTINGNAME", "VALUE" };//Don's use constants from SettingsManager project


        /// <summary>
        /// Reads the admin settings once and then writes the same five values into every project's
        /// meta database, each project in its own transaction. A failure for one project is logged
        /// and the loop goes on to the next, so the other projects still get their settings.
        /// </summary>
        public static void SetGeoSettingsForProject(ConnectionInformation adminConnectionInfo, Dictionary<Guid, ConnectionInformation> projectConnections)
        {
            IDictionary<string, string> systemSettings = ReadAllSettings(adminConnectionInfo);

            // The locale is lowercased here, so a stored value such as "EN-US" becomes "en-us" in
            // every project.
            string locale = GetValue(systemSettings, "InsightLocale", "en-us").ToLower();
            bool useGeoDb = GetBoolValue(systemSettings, UseGeoDbPropertyName, false);
            string geoConnectionString = GetValue(systemSettings, GeoConnectionStringPropertyName,
                    "Data Source=(local);Initial Catalog=GeoLocationData; User Id=sa;Password=sa;");
            string geoDbType = GetValue(systemSettings, GeoDbTypePropertyName, "MS SQL Server");
            string geoDbProvider = GetValue(systemSettings, GeoDbProviderPropertyName, "SQL");

            foreach (var pair in projectConnections)
            {
                var metaConnectionInfo = pair.Value;
                using (var metaConnection = ConnectionManager.GetDBConnection(metaConnectionInfo))
                {
                    try
                    {
                        SqlQueryExecutor.Retry(metaConnectionInfo, delegate(IDbTransaction metaTransaction)
                        {
                            PropertyManager.SetProperty("InsightLocale", locale, metaConnectionInfo, metaTransaction);
                            PropertyManager.SetProperty(UseGeoDbPropertyName, useGeoDb.ToString(), metaConnectionInfo, metaTransaction);
                            // Only the connection string is stored encrypted, which is why
                            // CreateOrUpdateDatabaseDocument assigns the stored value to
                            // CryptedConnectionString without decrypting it.
                            PropertyManager.SetProperty(GeoConnectionStringPropertyName, CryptoManager.Crypt(geoConnectionString), metaConnectionInfo, metaTransaction);
                            PropertyManager.SetProperty(GeoDbTypePropertyName, geoDbType, metaConnectionInfo, metaTransaction);
                            PropertyManager.SetProperty(GeoDbProviderPropertyName, geoDbProvider, metaConnectionInfo, metaTransaction);

                            // The delegate commits its own transaction; the five properties are
                            // written as one unit per project.
                            metaTransaction.Commit();
                        }, metaConnection);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Can't set Geo database settings for '{pair.Key}' project", e);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all four geo properties in one call. InsightLocale is not in the list, so it
        /// stays in the project after the document is built.
        /// </summary>
        private static void DeleteGeoSettings(ConnectionInformation adminConnectionInfo, IDbTransaction adminDbTransaction)
        {
            PropertyManager.DeleteProperty(adminConnectionInfo, adminDbTransaction, UseGeoDbPropertyName,
                GeoConnectionStringPropertyName, GeoDbTypePropertyName, GeoDbProviderPropertyName);
        }

        private static string GetValue(IDictionary<string, string> settings, string name, string defaultValue = null)
        {
            return settings.GetValueOrDefault<string, string>(name, defaultValue);
        }

        /// <summary>
        /// Any value that bool.TryParse rejects falls back to the default. For example, "true" or
        /// "False" parse, but "yes", "1" or a missing key (read as "") yield defaultValue.
        /// </summary>
        private static bool GetBoolValue(IDictionary<string, string> settings, string settingName, bool defaultValue)
        {
            var stringValue = GetValue(settings, settingName, "");
            bool value;
            if (!bool.TryParse(stringValue, out value))
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Must run after SetGeoSettingsForProject for the project; otherwise every property is
        /// null and the defaults below are used. The method reads the properties, builds and saves
        /// the document, and deletes the properties in the caller's meta transaction.
        /// </summary>
        public static void CreateOrUpdateDatabaseDocument(ConnectionInformation metaConnectionInfo, IDbTransaction metaTransaction)
        {
            string locale = PropertyManager.GetProperty("InsightLocale", metaConnectionInfo, metaTransaction) ?? "en-us";
            
            string useGeoDbStr = PropertyManager.GetProperty(UseGeoDbPropertyName, metaConnectionInfo, metaTransaction) ?? bool.FalseString;
            string geoConnectionString = PropertyManager.GetProperty(GeoConnectionStringPropertyName, metaConnectionInfo, metaTransaction) ?? "Data Source=(local);Initial Catalog=GeoLocationData; User Id=sa;Password=sa;";
            string geoDbType = PropertyManager.GetProperty(GeoDbTypePropertyName, metaConnectionInfo, metaTransaction) ?? "MS SQL Server";
            string geoDbProvider = PropertyManager.GetProperty(GeoDbProviderPropertyName, metaConnectionInfo, metaTransaction) ?? "SQL";

            // SetGeoSettingsForProject stores this value with bool.ToString ("True"/"False"), and
            // the default is bool.FalseString, so it parses. This call sits outside the try below.
            bool useGeoDb = bool.Parse(useGeoDbStr);

            ConnectionInformation geoConnectionInfo = new ConnectionInformation
                                       {
                                           DatabaseTypeName = geoDbType,
                                           ProviderName = geoDbProvider,
                                           CryptedConnectionString = geoConnectionString
                                       };

            using (var repository = new DBRepositoryWraper(metaConnectionInfo, metaTransaction))
            {
                // UseGeoDb is set once before the try and again after it, because the catch may
                // turn it off.
                GeoDatabaseDocument geoDatabaseDocument = new GeoDatabaseDocument(true, null);
                geoDatabaseDocument.Locale = locale;
                geoDatabaseDocument.UseGeoDb = useGeoDb;

                try
                {
                    GeoDataProvider.InitGeoDatabaseDocument(geoDatabaseDocument, geoConnectionInfo, "Layers", "LayerDependency");
                    ConnectionInformation dataConnectionInfo = GetDataConnection(repository);

                    // Tables are copied only when geo is enabled, a data connection was found, and
                    // the geo database exists. GetDataConnection returns null when the project has
                    // no SolutionConfigDocument, which skips the copy without raising an error.
                    if (useGeoDb && dataConnectionInfo != null && ConnectionManager.IsDatabaseExists(geoConnectionInfo, geoConnectionInfo.DatabaseName))
                    {
                        // Opening and disposing a connection to the geo database makes a
                        // connection failure surface here, before any table is created; the catch
                        // below then records it.
                        using (IDbConnection sourceDbConnection = ConnectionManager.GetDBConnection(geoConnectionInfo))
                        {
                            ConnectionManager.OpenConnection(sourceDbConnection, geoConnectionInfo);
                        }

                        using (var destDbConnection = ConnectionManager.GetDBConnection(dataConnectionInfo))
                        {
                            SqlQueryExecutor.Retry(dataConnectionInfo, delegate (IDbTransaction dataTransaction)
                            {
                                // Move all old geo-tables to connection
                                Guid updateGuid = Guid.NewGuid();
                                MoveTable(geoConnectionInfo, "CITIES", dataConnectionInfo, dataTransaction, "GEODATA_CITIES", updateGuid);
                                MoveTable(geoConnectionInfo, "COUNTIES", dataConnectionInfo, dataTransaction, "GEODATA_COUNTIES", updateGuid);
                                MoveTable(geoConnectionInfo, "COUNTRIES", dataConnectionInfo, dataTransaction, "GEODATA_COUNTRIES", updateGuid);
                                MoveTable(geoConnectionInfo, "STATES", dataConnectionInfo, dataTransaction, "GEODATA_STATES", updateGuid);
                                MoveTable(geoConnectionInfo, "ZIPCODES", dataConnectionInfo, dataTransaction, "GEODATA_ZIPCODES", updateGuid);

                                // The geo-location scripts run in the same data transaction, after
                                // the five tables exist.
                                ConnectionManager.ExecuteGeoLocationScripts(dataConnectionInfo, dataTransaction);

                                dataTransaction.Commit();
                            },
                            destDbConnection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the try, including GetDataConnection's "Data connection not
                    // found", turns geo off. The document is still saved and the properties are
                    // still deleted.
                    useGeoDb = false;
                    _logger.Error("Could not read geo layers", ex);
                }

                geoDatabaseDocument.UseGeoDb = useGeoDb;

                // The document goes into a container of type "GeoDatabase" under the document's
                // own Id and Name, and the serializer for the document's runtime type fills it.
                var documentContainer = new DocumentContainer(new DocumentDescriptor(geoDatabaseDocument.Id, "GeoDatabase", geoDatabaseDocument.Name, true));
                new DocumentHandler().GetSerializer(geoDatabaseDocument.GetType()).Save(documentContainer, geoDatabaseDocument);
                repository.SaveDocument(documentContainer);
            }

            // Deletion runs after the save and outside the try, so the properties are removed
            // whether or not the table copy succeeded.
            DeleteGeoSettings(metaConnectionInfo, metaTransaction);
        }

        /// <summary>
        /// Returns null only when no SolutionConfigDocument exists. It throws when one exists but
        /// yields no data source id or no connection string. Only the first SolutionConfigDocument
        /// container is used.
        /// </summary>
        public static ConnectionInformation GetDataConnection(DBRepositoryWraper repository)
        {
            DocumentContainer solutionConfigContainer = repository.GetContainers("SolutionConfigDocument").FirstOrDefault();

            if (solutionConfigContainer == null) return null;

            XDocument configDocument = CreateXmlDocument(solutionConfigContainer);

            Guid dataSourceGuid = Guid.Empty;
            // A missing or unparsable Id leaves dataSourceGuid as Guid.Empty, which skips the
            // lookup and leads to the exception below.
            XElement dataSourceElement = configDocument.Root?.Element("dataSource");
            if (dataSourceElement != null)
                Guid.TryParse(dataSourceElement.Attribute("Id").Value, out dataSourceGuid);

            if (dataSourceGuid != Guid.Empty)
            {
                XDocument dataSourceDocument = CreateXmlDocument(repository.GetContainerById(dataSourceGuid, string.Empty, "DataSource"));

                // Two layouts are accepted: a Connection element directly under the root, or
                // Connections/ConnectionContainer/Connection. In both cases the first matching
                // element is used.
                XElement connectionElement = dataSourceDocument.Root?.Element("Connection");
                if (connectionElement == null)
                {
                    XElement connectionsElement = dataSourceDocument.Root?.Element("Connections");
                    if (connectionsElement != null)
                    {
                        XElement connectionContainerElement = connectionsElement.Element("ConnectionContainer");
                        if (connectionContainerElement != null)
                            connectionElement = connectionContainerElement.Element("Connection");
                    }
                }

                if (connectionElement != null)
                {
                    // The DatabaseName attribute fills DatabaseTypeName. Missing attributes read
                    // as "", and only an empty connection string rejects the element.
                    string databaseTypeName = GetAttributeValue(connectionElement, "DatabaseName");
                    string providerName = GetAttributeValue(connectionElement, "ProviderName");
                    string cryptedConnectionString = GetAttributeValue(connectionElement, "ConnectionString");

                    if (!string.IsNullOrEmpty(cryptedConnectionString))
                    {
                        return new ConnectionInformation
                        {
                            DatabaseTypeName = databaseTypeName,
                            ProviderName = providerName,
                            CryptedConnectionString = cryptedConnectionString
                        };
                    }
                }
            }

            throw new ApplicationException("Data connection not found");
        }

        /// <summary>
        /// Returns "" instead of null for a missing attribute, so callers can use
        /// string.IsNullOrEmpty.
        /// </summary>
        private static string GetAttributeValue(XElement element, string attrName)
        {
            XAttribute attr = element.Attribute(attrName);
            if (attr == null)
                return "";

            return attr.Value;
        }

        private static XDocument CreateXmlDocument(DocumentContainer documentContainer)
        {
            return XDocument.Parse(XMLContainer.GetXmlDocument(documentContainer));
        }

        /// <summary>
        /// Reads the name and value columns positionally, in the order given in
        /// SETTINGS_DB_TABLE_COLUMNS. The indexer assignment means a repeated setting name keeps
        /// the value read last.
        /// </summary>
        private static IDictionary<string, string> ReadAllSettings(ConnectionInformation connectionInfo)
        {
            IDictionary<string, string> settings = new Dictionary<string, string>();

            var sql = new SqlSelect(SETTINGS_DB_TABLE, SETTINGS_DB_TABLE_COLUMNS);

            using (var rdr = SqlQueryExecutor.ExecuteReader(connectionInfo, sql))
            {
                while (rdr.ReadAndResetColumnIndex())
                {
                    string name = null;
                    rdr.GetNextColumnValue(ref name);

                    string value = null;
                    rdr.GetNextColumnValue(ref value);

                    settings[name] = value;
                }
            }

            return settings;
        }

        /// <summary>
        /// Creates the target table with the source's columns, including any auto-increment column,
        /// and copies the rows into it. Only then does it add the UpdateID Guid column with
        /// updateColumnValue, so the copy still uses the source's column list. All three steps run
        /// in the target transaction.
        /// </summary>
        private static void MoveTable(ConnectionInformation fromConnectionInfo, string fromTableName, ConnectionInformation toDbConnectionInfo, IDbTransaction toDbTransaction, string toTableName, Guid updateColumnValue)
        {
            var schema = ConnectionManager.GetSchema(fromConnectionInfo);
            List<DBColumn> columns = ((DBItemsList)schema.GetTableFields(fromConnectionInfo, fromTableName)).Columns.OfType<DBColumn>().ToList();
            var sql = new SqlCreateTable(toTableName);
            sql.Columns.AddRange(CreateColumns(columns, sql.Table, includeAutoIncrementColumn: true));

            SqlQueryExecutor.ExecuteNonQuery(toDbConnectionInfo, sql, toDbTransaction);

            CopyData(fromConnectionInfo, fromTableName, toDbConnectionInfo, toDbTransaction, toTableName, columns);

            var sqlUpdate = new SqlAlterTable(toTableName, SqlColumnOperation.Add);
            sqlUpdate.AddColumn("UpdateID", DbType.Guid, false, updateColumnValue);

            SqlQueryExecutor.ExecuteNonQuery(toDbConnectionInfo, sqlUpdate, toDbTransaction);
        }

        /// <summary>
        /// When includeAutoIncrementColumn is false, any column built as a SqlAutoIncrementColumn
        /// is dropped. MoveTable passes true to keep every column in the CREATE TABLE.
        /// </summary>
        private static SqlColumn[] CreateColumns(IEnumerable<DBColumn> columns, SqlTable table = null, bool includeAutoIncrementColumn = false)
        {
            var sqlColumns = columns.Select(c => CreateColumn(table, c));
            if (!includeAutoIncrementColumn)
                sqlColumns = sqlColumns.Where(c => !(c is SqlAutoIncrementColumn));

            return sqlColumns.ToArray();
        }

        /// <summary>
        /// A native SQL type, when the schema reports one, is converted to a DbType; otherwise the
        /// schema's own DbType is used. A column reported as SqlDbType.Float gets its converted
        /// type and is also marked "HighPrecisionType". The UDT name and length are copied as well.
        /// </summary>
        private static SqlColumn CreateColumn(SqlTable table, DBColumn column)
        {
            SqlColumn sqlColumn = new SqlColumn(table, column.ColumnName, DbType.Object, true);
            sqlColumn.Type = column.SQLDbType == null
                ? column.Type
                : TypeConversion.ConvertSQLToDbType(column.SQLDbType.Value);
            if (column.SQLDbType != null && column.SQLDbType == SqlDbType.Float)
                sqlColumn.SpecialType = "HighPrecisionType";
            sqlColumn.UdtType = column.TypeRepresentation;
            sqlColumn.Length = column.ColumnLength;
            return sqlColumn;
        }

        /// <summary>
        /// Rows are read from the source outside any transaction and buffered into one
        /// SqlFastInsert, which runs once in the target transaction. GetValues fills the array by
        /// position, so the SELECT and INSERT column lists must come from the same columns in the
        /// same order.
        /// </summary>
        private static void CopyData(
            ConnectionInformation fromDbConnection, string fromTableName,
            ConnectionInformation toDbConnection, IDbTransaction toDbTransaction, string toTableName,
            List<DBColumn> columns)
        {
            SqlSelect select = new SqlSelect(fromTableName);
            select.Columns.AddRange(CreateColumns(columns, select.From));

            SqlFastInsert sqlInsert = new SqlFastInsert(toTableName);
            sqlInsert.AddColumns(CreateColumns(columns, sqlInsert.Table));

            using (var rdr = SqlQueryExecutor.ExecuteReader(fromDbConnection, select))
            {
                while (rdr.Read())
                {
                    // The array is sized from the insert's columns, so each source row must have
                    // exactly that many values for GetValues to fill it.
                    var values = new object[sqlInsert.Columns.Count];
                    rdr.GetValues(values);
                    sqlInsert.AddRow(values);
                }

                SqlQueryExecutor.ExecuteNonQuery(toDbConnection, sqlInsert, toDbTransaction);
            }
        }

        /// <summary>
        /// Builds one row of insert values, matched to the columns by index. A "geometry" column's
        /// text is turned into binary and wrapped in Geometry_FromBinary with a parameter named by
        /// the column index; for example, column 3 uses "p3". Empty text, such as a DBNull that
        /// becomes "", or an empty byte result inserts NULL. Every other column becomes a constant.
        /// </summary>
        private static void AddRowValues(List<DBColumn> columns, object[] values, SqlInsert insert)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (columns[i].TypeRepresentation != null && string.Compare(columns[i].TypeRepresentation, "geometry") == 0)
                {
                    string strValue = values[i].ToString();
                    byte[] bytes = new byte[0];
                    if (!string.IsNullOrEmpty(strValue))
                        bytes = GetGeometryBytes(strValue);

                    if (bytes.Length == 0)
                    {
                        insert.Values.Add(SqlConstant.Null);
                    }
                    else
                    {
                        string paramName = string.Format("p{0}", i);
                        insert.Values.Add(new SqlFunction("Geometry_FromBinary",
                                                            new SqlParam(paramName, bytes)));
                    }
                }
                else
                {
                    insert.Values.Add(new SqlConstant(values[i]));
                }
            }
        }

        private static byte[] GetGeometryBytes(string s)
        {
            // Parses the text as well-known text with SRID 0 and returns its well-known binary
            // buffer.
            SqlGeometry geom = SqlGeometry.STGeomFromText(new SqlChars(new SqlString(s)), 0); //USE 0 instead of 10406. Back from SRS 4326 to SRS 0
            SqlBytes bytes = geom.STAsBinary();
            return bytes.Buffer;
        }

        /// <summary>
        /// Builds a single INSERT ... SELECT whose table names are qualified with each connection's
        /// database name, so the server copies the rows itself. This requires both databases to be
        /// reachable from the target connection.
        /// </summary>
        private static void CopyDataFromSameServer(ConnectionInformation fromDbConnection, string fromTableName,
            ConnectionInformation toDbConnection, IDbTransaction toDbTransaction, string toTableName, List<DBColumn> columns)
        {
            SqlSelect select = new SqlSelect(new SqlTable(fromTableName, fromDbConnection.DatabaseName));
            select.Columns.AddRange(columns.Select(c => new SqlColumn(select.From, c.ColumnName, DbType.Object, true)));
            
            var sqlInsert = new SqlInsert(new SqlTable(toTableName, toDbConnection.DatabaseName), select);

            SqlQueryExecutor.ExecuteNonQuery(toDbConnection, sqlInsert, toDbTransaction);
        }
    }
}
