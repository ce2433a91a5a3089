/*
 * Base for report generators that keep the constructor's filter data, expose its session
 * documents, and return the finished report as bytes from Generate.
 */
namespace WcfDataService.Code
{
    internal abstract class BaseReportGenerator
    {
        internal readonly ReportFiltersData ReportFiltersData;
        internal abstract byte[] Generate();

        protected InsightService.SessionDocuments _sessionDocuments { get { return ReportFiltersData.SessionDocuments; } }

        internal BaseReportGenerator(ReportFiltersData reportFiltersData)
        {
            this.ReportFiltersData = reportFiltersData;
        }
    }
}
