/*
 * Helper for record alert messages, using the shared save-and-email behaviour unchanged.
 */
using IxbeDor.Insight.DataDefs.AlertMessages;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.AlertMessages
{
	class RecordAlertMessageHelper : BaseAlertMessageHelper<RecordAlertMessage>
	{
	}
}
