/*
 * Handles R model documents. CreateUpdates reports no changes. AfterDelete removes the model's row
 * from the RModels table and, on Oracle with an IOracleRStorage service registered, also drops the
 * stored model. GetAttributes describes the first root source of the document's mapping: its base
 * data source id and name, and whether records come directly from a table or are derived.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class RModelBuilder : DBMappingDocumentBuilder
    {
        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, IDocumentStorage storage, StorageContext cdap)
        {
            // An empty CheckResponse means a save of this document type triggers no schema
            // updates.
            return new CheckResponse();
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));
            // Builds a delete on RModels whose Id column equals the deleted document's id, then
            // runs it against the storage's data connection.
            SqlDelete deleteQuery = new SqlDelete("RModels");
            SqlColumn column = new SqlColumn(deleteQuery.From, "Id", DbType.Object, nullable: false);
            deleteQuery.Where.Items.Add(column, SqlOperator.Equal, new SqlConstant(id));
            ConnectionInformation dataConnectionInfo = RepositoryDocumentHelper.GetDataConnection(storage);
            SqlQueryExecutor.ExecuteNonQuery(dataConnectionInfo, deleteQuery);
            // Only the database type and the service's presence are checked here, not the
            // UseIntegratedRSupport flag.
            if (dataConnectionInfo.DatabaseType == EDatabaseType.Oracle && GlobalServiceProvider.TryGetService(out IOracleRStorage _oracleRStorage))
            {
                _oracleRStorage.DropModel(id, dataConnectionInfo);
            }
        }
        public override List<DocumentAttribute> GetAttributes(IIdentifiable document, IDocumentStorage storage)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));

            List<DocumentAttribute> attributes = new List<DocumentAttribute>();
            // A document that is not an IDBMappingDocument, or a mapping with no root sources,
            // leaves source null and yields an empty list.
            var castedDoc = document as IDBMappingDocument;
            DBMappingSourceBase source = castedDoc?.DBMapping.RootSources.FirstOrDefault();
            if (source != null)
            {
                // The data source id and name are added only when GetBaseConnection returns a
                // source, but RecordType is added for every root source.
                DataSource dataSource = castedDoc.DBMapping.GetBaseConnection();
                if (dataSource != null)
                {
                    var id = dataSource.Id;
                    var name = dataSource.Name;
                    attributes.Add(new DocumentAttribute("RootDataSourceId", id.ToString()));
                    attributes.Add(new DocumentAttribute("RootDataSourceName", name));
                }

                // Example: a root source whose document is a DataSourceTable gives "recordDirect";
                // any other source document gives "recordDerived".
                string directionValue = source.SourceDocument.Document is DataSourceTable ? "recordDirect" : "recordDerived";
                DocumentAttribute att = new DocumentAttribute("RecordType", directionValue);
                attributes.Add(att);
            }

            return attributes;
        }
    }
}
