/*
 * Document helper for TooltipFormat objects; every behaviour is inherited unchanged from
 * BaseDocumentHelper.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;

namespace IxbeDor.Insight.InsightDataBaseManager.CommonInsightSettings
{
    public class TooltipFormatHelper : BaseDocumentHelper<TooltipFormat>
    {
    }
}
