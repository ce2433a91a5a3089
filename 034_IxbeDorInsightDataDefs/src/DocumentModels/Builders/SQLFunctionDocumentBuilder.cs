/*
 * Builder for SQL function documents. They report no references, and each save on an admin storage
 * also registers the function with the query template loader for that storage's tenant.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace  IxbeDor.Insight.DataDefs.DocumentModels.Builders
{

	#region Class SQLFunctionDocumentBuilder 

	internal class SQLFunctionDocumentBuilder : DocumentBuilderBase<SQLFunctionDocument>
	{
		#region Overriden Methods

		protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(SQLFunctionDocument document, IDocumentStorage storage, StorageContext context)
		{
			return new DocumentReferenceInfo[0];
		}

		protected override void InternalBeforeSave(SQLFunctionDocument document, IDocumentStorage storage, User user, StorageContext context)
		{
			// The base pre-save work runs first, so the loader receives the document after that
			// step has run.
			base.InternalBeforeSave(document, storage, user, context);
			// Only admin storage supplies a tenant id; on other storage the loader is not updated.
			if (storage is IAdminStorage adminStorage)
			{
				QueryTemplateLoader.Instance.SetAdditionSQlFunction(new[] { document }, adminStorage.TenantId, false);
			}
		}

		#endregion
	}

	#endregion
}
