/*
 * Fault kinds for mobile clients: a default fault or an expired session.
 */
namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    public enum EMobileFaultType
    {
        Default,
        SessionExpired
    }
}
