/*
 * Document helper for DateTimeNamedFormat objects, adding nothing to what BaseDocumentHelper
 * already does.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;

namespace IxbeDor.Insight.InsightDataBaseManager.CommonInsightSettings
{
    public class DateTimeNamedFormatHelper : BaseDocumentHelper<DateTimeNamedFormat>
    {
    }
}
