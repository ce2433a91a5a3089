/*
 * A WCF web contract for logging in and out, with both operations exchanging key/value pairs as
 * JSON over WebInvoke, which defaults to POST.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using WcfDataService.Code;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;


namespace WcfDataService
{
    [ServiceContract]
    public interface IWebAuthentication
    {
        /// <summary>
        /// The request body is the bare key/value collection, because no body style is set, and the
        /// AuthorizationParameters result is returned as JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        AuthorizationParameters Login(ICollection<KeyValuePair<string, string>> parameters);

        /// <summary>
        /// WrappedRequest is required here because two values, parameters and authorization, travel
        /// in the body as named JSON members.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void Logout(ICollection<KeyValuePair<string, string>> parameters, string authorization);
    }
}
