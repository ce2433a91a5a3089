/*
 * Answers data-source metadata and query requests by forwarding each one to a remote adapter at a
 * configurable host and port. Each remote method opens its own AdapterManagementProxy, sends a
 * command object carrying the connection information, casts the reply to that same command type
 * and reads its result fields. The proxy is disposed when the method returns. Init can replace the
 * host and port used by later calls. The table-count, table-record and table-name calls also copy
 * extra reply data back onto the caller's ConnectionInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;
using ConnectionInformation = IxbeDor.Insight.DBCore.ConnectionInformation;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class StudioDataAccessService : IDataAccessService, IConnectionTestProvider
    {
        private string _host;
        private int _port;

        public StudioDataAccessService(string host, int port)
        {
            this._host = host;
            this._port = port;
        }

        /// <summary>
        /// Affects only later calls, since each method reads the fields when it opens its proxy.
        /// </summary>
        public void Init(string host, int port)
        {
            this._host = host;
            this._port = port;
        }


        /// <summary>
        /// Failure to reach the adapter is returned as the exception message instead of thrown;
        /// errors from sending the command propagate. On success the text is the Message carried by
        /// the adapter's reply.
        /// </summary>
        public string TestConnection(ConnectionInformation connection,bool debug=false)
        {
            using (var proxi = new AdapterManagementProxy())
            {
                try
                {
                    proxi.OpenConnection(_host,_port);
                }
                catch (Exception exc)
                {
                    return exc.Message;
                }
                return ((TestConnectionCommand)proxi.SendCommand(new TestConnectionCommand(connection){Debug = debug})).Message;  

            }
        }

        /// <summary>
        /// Answered locally without contacting the adapter.
        /// </summary>
        public string GetConnectionString( [NotNull] ConnectionInformation connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            return connection.ConnectionString;
        }

        public long GetDatabaseSize(ConnectionInformation information)
        {
            using (var proxi = new AdapterManagementProxy())
            {

                // Connection failures propagate to the caller here, unlike TestConnection.
                proxi.OpenConnection(_host, _port);
                return ((GetDatabaseSize)proxi.SendCommand(new GetDatabaseSize { Information = information })).Size;
            }
        }

        public string[] GetSchemas(ConnectionInformation information)
        {
            using (var proxi = new AdapterManagementProxy())
            {

                proxi.OpenConnection(_host, _port);
                return ((GetSchemas)proxi.SendCommand(new GetSchemas { Information = information })).Schemas;
            }
        }


        public int GetTablesCount(ConnectionInformation connectionInfo,  string[] schemas,
            [CanBeNull]string tableMask, bool useView = true)
        {
            using (var proxi = new AdapterManagementProxy())
            {

                proxi.OpenConnection(_host, _port);
                var result =
                    ((GetTablesCount)
                        proxi.SendCommand(new GetTablesCount
                        {
                            Information = connectionInfo,
                            Schemas = schemas,
                            TableMask = tableMask,
                            UseView = useView
                        }));
                // Overwrites the caller's AdditionObject with the reply's, even when that is null.
                // With three or more elements, element 2 becomes the certificate on the
                // authorization object, created when absent; shorter arrays leave any existing
                // authorization as it is.
                connectionInfo.AdditionObject = result.AdditionObject;
                if (result.AdditionObject != null && result.AdditionObject.Length>2)
                {
                   if(connectionInfo.AutorizationAdditionObject==null)
                       connectionInfo.AutorizationAdditionObject=new WSAutorization();
                    connectionInfo.AutorizationAdditionObject.Certificate = result.AdditionObject[2];
                }
                return result.Count;
            }
        }

        public List<DataSourceTable> GetTableRecords(ConnectionInformation connectionInfo, string[] schemas,
            [CanBeNull]string tableMask, bool useView = true)
        {
            using (var proxi = new AdapterManagementProxy())
            {

                proxi.OpenConnection(_host, _port);
                var result =
                    ((GetTableRecords)
                        proxi.SendCommand(new GetTableRecords
                        {
                            Information = connectionInfo,
                            Schemas = schemas,
                            TableMask = tableMask,
                            UseView = useView
                        }));
                // Same write-back as GetTablesCount, so listing table records can also refresh the
                // connection's certificate.
                connectionInfo.AdditionObject = result.AdditionObject;
                if (result.AdditionObject!=null && result.AdditionObject.Length > 2)
                {
                    if (connectionInfo.AutorizationAdditionObject == null)
                        connectionInfo.AutorizationAdditionObject = new WSAutorization();
                    connectionInfo.AutorizationAdditionObject.Certificate = result.AdditionObject[2];
                }


                // Copies the reply records into a new list.
                return result.Records.ToList();
            }
        }

        public GetTableNameResponce GetTableNames(ConnectionInformation connectionInfo, string[] schemas, string tableMask,
            bool useView = true)
        {
            using (var proxi = new AdapterManagementProxy())
            {


                    proxi.OpenConnection(_host, _port);
                    var result =
                        ((GetTableNames)
                            proxi.SendCommand(new GetTableNames
                            {
                                Information = connectionInfo,
                                Schemas = schemas,
                                TableMask = tableMask,
                                UseView = useView,

                            }));
                connectionInfo.AdditionObject = result.AdditionObject;
                // Reply shape picks the response: 3 or more elements give names, elements 0 and 1
                // and the authorization; exactly 2 give names with elements 0 and 1 and leave the
                // certificate unchanged; null or fewer elements give names only.
                if (result.AdditionObject != null && result.AdditionObject.Length > 2)
                    {
                    if (connectionInfo.AutorizationAdditionObject == null)
                        connectionInfo.AutorizationAdditionObject = new WSAutorization();
                    connectionInfo.AutorizationAdditionObject.Certificate = result.AdditionObject[2];
                    return new GetTableNameResponce(result.Names, result.AdditionObject[0], result.AdditionObject[1],connectionInfo.AutorizationAdditionObject);

                }
                if (result.AdditionObject != null && result.AdditionObject.Length == 2)
                {
                    return new GetTableNameResponce(result.Names, result.AdditionObject[0], result.AdditionObject[1]);
                    
                }
                return new GetTableNameResponce(result.Names);
            }
        }

        public List<DataSourceField> GetTableFields([NotNull] ConnectionInformation connection, string table, string owner = null)
        {
            using (var proxi = new AdapterManagementProxy())
            {


                proxi.OpenConnection(_host, _port);
                var result =
                    ((GetTableFields)
                        proxi.SendCommand(new GetTableFields
                        {
                            Information = connection,
                            TableName = table
                        }));
                // Returns the fields as a new list copied from the reply's table.
                return result.TableFields.Fields.ToList();
            }
        }

        /// <summary>
        /// Sends the same command as GetTableFields but returns the reply's whole table object
        /// rather than a copied field list.
        /// </summary>
        public DataSourceTable GetTable(ConnectionInformation connection, string table,
            string owner = null)
        {

            using (var proxi = new AdapterManagementProxy())
            {


                proxi.OpenConnection(_host, _port);
                var result =
                    ((GetTableFields)
                        proxi.SendCommand(new GetTableFields
                        {
                            Information = connection,
                            TableName = table,
                        }));
                return result.TableFields;
            }
        }

        #region ExecuteQuery

        /// <summary>
        /// Sends the query text as given and returns the reply's rows, each row an object array.
        /// </summary>
        public List<object[]> ExecuteQuery(ConnectionInformation connectionInfo, string sqlQuery)
        {
            using (var proxi = new AdapterManagementProxy())
            {
                proxi.OpenConnection(_host, _port);
                var command = new ExecuteQueryCommand {Information = connectionInfo,SqlQuery = sqlQuery};
                   var result =                        (ExecuteQueryCommand)proxi.SendCommand(command);
                return result.Result;
            }
        }
        #endregion


    }
}
