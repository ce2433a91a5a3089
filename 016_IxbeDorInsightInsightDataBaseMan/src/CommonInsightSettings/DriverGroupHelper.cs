/*
 * Document helper for GlobalDriverGroup objects, adding nothing to the behaviour inherited from
 * BaseDocumentHelper.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.CommonInsightSettings
{
    public class DriverGroupHelper : BaseDocumentHelper<GlobalDriverGroup>
    {
    }
}
