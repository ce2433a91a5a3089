// Stands in for System.ServiceModel.Web.WebFaultException (.NET 4), which Mono 6.8 lacks.
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WcfDataService
{
    /// <summary>
    /// A fault answered with the given HTTP status.
    /// </summary>
    public class WebFaultException : FaultException
    {
        public WebFaultException(HttpStatusCode statusCode)
            : base(statusCode.ToString())
        {
            StatusCode = statusCode;
            if (WebOperationContext.Current != null)
                WebOperationContext.Current.OutgoingResponse.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
