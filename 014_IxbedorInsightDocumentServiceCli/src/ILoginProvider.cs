/*
 * WCF login contract, inherited by IDocumentService, that reports the authentication type and
 * returns a session Guid plus an out User from Login or ChangePassword. Logout takes the
 * parameters and a ComponentToken.
 */
using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using DataDefs = IxbeDor.Insight.DataDefs;
using System.ServiceModel;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.DocumentServiceClient
{
    [ServiceContract(Namespace = "LoginServiceNS")]
    public interface ILoginProvider
    {
        [OperationContract]
        EAuthenticationType GetAuthenticationType(EApplicationType applicationType, string applicationName, string serverName);

        /// <summary>
        /// Each FaultContract lets the service send that type as a typed fault, which WCF clients
        /// can catch as FaultException of that type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WrongPasswordExceptionFault))]
        [FaultContract(typeof(LicenseException))]
        [FaultContract(typeof(ProjectUnavailableExceptionFault))]
        [FaultContract(typeof(UserRightsException))]
        Guid Login(ParametersDictionary parameters, out User user);

        /// <summary>
        /// Change passoword, then login
        /// </summary>
        [OperationContract]
        Guid ChangePassword(ParametersDictionary parameters, string password, out User user);

        /// <summary>
        /// Break session
        /// </summary>
        [OperationContract]
        void Logout(ParametersDictionary parameters, DataDefs.DataService.ComponentToken token);

        [OperationContract]
        long LoadModelChangeTime(Guid sessionId);
    }
}
