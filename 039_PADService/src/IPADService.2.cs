/*
 * Declares a WCF service contract whose operations take a login and password to send a Session or
 * check credentials, or return secure fields.
 */
using System.ServiceModel;

namespace PADService
{
    [ServiceContract]
    public interface IPADService
    {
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
