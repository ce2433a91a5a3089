using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using WcfDataService.Code.MetricsMart;

namespace WcfDataService
{
    /// <summary>
    /// The metrics mart contract: rows of a project's record, metric or translation table, read with
    /// GET. Project, object type and object name are path segments; columns, the from/to dates and
    /// the filters go in the query string (MetricsMartWebHttpBehavior converts arrays and nullable
    /// values there). The same contract is served over basicHttp (SOAP).
    /// </summary>
    [ServiceContract(Namespace = "urn:ixbedor:insight:metrics-mart")]
    public interface IMetricsMartDataService
    {
        [OperationContract]
        [WebGet(UriTemplate = "{projectName}/{objectType}/{objectName}?columns={columns}&from={from}&to={to}&filters={filters}")]
        MetricsMartResult GetResult(string projectName, string objectType, string objectName, string[] columns = null,
            DateTime? from = null, DateTime? to = null, FilterParam[] filters = null);
    }
}
