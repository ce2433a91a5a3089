/*
 * Controls whether an import may change the viewer URL in the e-mail notification settings. Tenant
 * admins get a full override; anyone else, including a null user, gets a merge that keeps the
 * existing URL.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
	public class EMailNotificationsSettingsImportMerge : IImportMerge
	{
		private bool _allowChangeViewerUrl;


		public EMailNotificationsSettingsImportMerge(User currentUser)
		{
			_allowChangeViewerUrl = currentUser?.IsTenantAdmin ?? false;
		}

		public EImportMergeType GetMergeType(IIdentifiable importedDoc)
		{
			return _allowChangeViewerUrl ? EImportMergeType.Override : EImportMergeType.Merge;
		}

		public IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
		{
			EMailNotificationsSettings original = (EMailNotificationsSettings)originalDoc;
			EMailNotificationsSettings importedSettings = (EMailNotificationsSettings)importedDoc;

			if (!_allowChangeViewerUrl)
			{
				// When no original settings exist, the URL becomes empty rather than taking the
				// imported value.
				importedSettings.ViewerUrl = original?.ViewerUrl ?? string.Empty;
			}
			return importedSettings;
		}
	}
}
