/*
 * Helper for metric alert messages. It shows a user a document only when the base check, the
 * user's document rights and the user's property filters all pass.
 */
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.AlertMessages
{
	class MetricAlertMessageHelper : BaseAlertMessageHelper<MetricAlertMessage>
	{
		protected override bool CheckDocument(User user, MetricAlertMessage obj)
		{
		    return base.CheckDocument(user, obj) && 
                user.CheckDocumentRights(obj) && 
                user.UserProperties.CheckFilters(obj.UserProperties, true);
		}
	}
}
