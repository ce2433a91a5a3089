// Stands in for System.ServiceModel.Web.WebFaultException<T> (.NET 4), which Mono 6.8 lacks.
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WcfDataService
{
    /// <summary>
    /// A fault with a detail, answered with the given HTTP status.
    /// </summary>
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode)
            : base(detail, detail?.ToString() ?? statusCode.ToString())
        {
            StatusCode = statusCode;
            if (WebOperationContext.Current != null)
                WebOperationContext.Current.OutgoingResponse.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
