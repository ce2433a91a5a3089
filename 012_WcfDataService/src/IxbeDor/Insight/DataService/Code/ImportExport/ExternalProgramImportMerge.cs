/*
 * Import merge policy that either overrides or preserves documents. Changes are allowed outside
 * multi-tenant mode, or for a tenant administrator; a null user in multi-tenant mode gets
 * Preserve.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    class ExternalProgramImportMerge : IImportMerge
    {
        private bool _allowChange;

        public ExternalProgramImportMerge(User currentUser, bool isMultiTenantMode)
        {
            _allowChange = !isMultiTenantMode || (currentUser?.IsTenantAdmin ?? false);
        }

        public EImportMergeType GetMergeType(IIdentifiable importedDoc)
        {
            return _allowChange ? EImportMergeType.Override : EImportMergeType.Preserve;
        }

        /// <summary>
        /// Merging is not supported; a call throws NotSupportedException.
        /// </summary>
        public IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
        {
            throw new NotSupportedException();
        }
    }
}
