/*
 * Carries a web-service call's HTTP status, content type, response body and error text as a
 * serializable data contract.
 */
using System.Net;
using System.Runtime.Serialization;


namespace WcfDataService.Code.AlertsDistribution.Threads
{
    [DataContract]
    public class WSCallResponse
    {
        [DataMember]
        public HttpStatusCode StatusCode { get; set; }
        [DataMember]
        public string ContentType { get; set; }
        [DataMember]
        public string ResponseText { get; set; }
        [DataMember]
        public string ErrorText { get; set; }
    }
}
