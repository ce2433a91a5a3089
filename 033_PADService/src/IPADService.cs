/*
 * Defines a WCF service contract: three operations take a login and password, two of them also
 * sending a Session (one adding a version), and one parameterless operation returns strings.
 */
namespace PADService
{
    using System.ServiceModel;
    using System.Web;
    using System.Transactions;
    using System.Security.Permissions;
    using System.Security.Principal;

    /// <summary>
    /// WCF exposes to clients only the members marked OperationContract.
    /// </summary>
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
