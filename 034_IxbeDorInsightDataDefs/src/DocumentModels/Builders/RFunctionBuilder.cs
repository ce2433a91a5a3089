/*
 * Keeps an R function's script in step with an Oracle R store. It reports the function's model as
 * its only possible reference. After a save or delete it stores or drops the script there, but
 * only when an IOracleRStorage service is registered and the data connection is Oracle with
 * integrated R support enabled.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public sealed class RFunctionBuilder : DocumentBuilderBase<RFunction>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(RFunction document,
            IDocumentStorage storage, StorageContext context)
        {
            // The null check sits outside the local iterator, so it throws at the call instead of
            // waiting until the result is enumerated.
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            return GetModelReferences();

            IEnumerable<DocumentReferenceInfo> GetModelReferences()
            {
                // A function without a model yields an empty sequence.
                if (document.Model != null)
                    yield return new DocumentReferenceInfo(document.Model);
            }
        }

        protected override void InternalAfterSave(RFunction function, IDocumentStorage storage, User user)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));

            base.InternalAfterSave(function, storage, user);

            // TryGetService is checked first, so without a registered service the connection
            // lookup in IsOracleIntegratedRSupport never runs.
            if (GlobalServiceProvider.TryGetService(out IOracleRStorage _oracleRStorage)
                && IsOracleIntegratedRSupport(storage))
            {
                var connection = RepositoryDocumentHelper.GetDataConnection(storage);
                _oracleRStorage.SaveScript(function, connection);
            }
        }

        public override void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));

            if (GlobalServiceProvider.TryGetService(out IOracleRStorage _oracleRStorage)
                && IsOracleIntegratedRSupport(storage))
            {
                var connection = RepositoryDocumentHelper.GetDataConnection(storage);
                // Only the id is available after deletion, so the script is dropped by id.
                _oracleRStorage.DropScript(id, connection);
            }
        }

        private bool IsOracleIntegratedRSupport(IDocumentStorage storage)
        {
            var connection = RepositoryDocumentHelper.GetDataConnection(storage);
            // Both conditions are required. Example: a non-Oracle connection with
            // UseIntegratedRSupport true returns false.
            return connection.DatabaseType == EDatabaseType.Oracle && connection.UseIntegratedRSupport;
        }
    }
}
