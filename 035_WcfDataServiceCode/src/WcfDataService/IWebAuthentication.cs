/*
 * WCF contract for web login and logout, both called by HTTP POST with JSON request bodies.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
namespace WcfDataService
{   
    [ServiceContract]
    public interface IWebAuthentication
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AuthorizationParameters Login(ICollection<KeyValuePair<string, string>> parameters);

        /// <summary>
        /// Only the request format is set here, since Logout returns nothing.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void Logout(string authorization);
    }
}
