/*
 * Supplies the DataSource hooks for the document builder. When references are requested, it copies
 * the retry, schema and authorization settings from the document onto its Connection and reports
 * no references. Before a save it restores the connection string, and when a copy is made it gives
 * each table reference a new Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

using User = IxbeDor.Insight.DataDefs.AuthenticationCore.User;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public class DataSourceBuilder : DocumentBuilderBase<DataSource>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(DataSource document, IDocumentStorage storage)
        {
            document.Connection.TriesCount = document.TriesCount;
            document.Connection.TimeBetweenTries = document.TimeBetweenTries;

            // For the WS database type, UseSchema is forced on in the document as well as in the
            // connection, overriding any stored false.
            if (document.Connection.DatabaseType == DBCore.EDatabaseType.WS)
                document.UseSchema = true;

            document.Connection.UseSchema = document.UseSchema;
            document.Connection.AutorizationAdditionObject = document.WSAutorization;

            // The settings above are applied as a side effect, and the result is always an empty
            // sequence.
            return Enumerable.Empty<DocumentReferenceInfo>();
        }

        protected override void InternalBeforeSave(DataSource document, IDocumentStorage storage, User user)
        {
            // The base step runs first, and only then is the connection string restored.
            base.InternalBeforeSave(document, storage, user);
            document.Connection.RestoreConnectionString();
        }

        protected override void InternalChangeCopy(DataSource document, IDocumentStorage storage, User user)
        {
            // New Ids keep the copy's table references distinct from those of the source document.
            foreach (DocumentReference<DataSourceTable> dsTable in document.Tables)
                dsTable.Id = Guid.NewGuid();
        }
    }
}
