/*
 * WCF service contract for publishing, sending sessions, checking credentials and listing secure
 * field names. Most of its operations take a login and password along with their payload.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using PADService;

namespace PADService
{
    [ServiceContract]
    public interface IPADService
    {
        [OperationContract]
        void OnPublish(string login, string password, Publish p);

        [OperationContract]
        void SendSession(string login, string password, Session session);

        [OperationContract]
        void SendSessionEx(string login, string password, Session session, string version);

        [OperationContract]
        string Check(string login, string password);

        [OperationContract]
        string[] GetSecureFields();
    }
}
