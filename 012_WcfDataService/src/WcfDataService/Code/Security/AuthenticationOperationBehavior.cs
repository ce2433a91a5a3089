/*
 * Per-operation WCF behavior that, when the dispatcher is built, replaces the operation's invoker
 * with an AuthenticationOperationInvoker wrapping the existing one, so each call to that operation
 * passes the authentication and project checks before the service method runs. The client-side,
 * binding-parameter and validation hooks do nothing.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Provides control over the authorization behavior of the WCF service operation.
    /// </summary>
    public class AuthenticationOperationBehavior : IOperationBehavior
    {
        public AuthenticationOperationBehavior(int? projectNameIdx)
        {
            ProjectNameIdx = projectNameIdx;
        }

        /// <summary>
        /// Position of the project-name argument in the operation's inputs array, handed unchanged
        /// to the invoker; null turns the project check off.
        /// </summary>
        public int? ProjectNameIdx { get; set; }

        #region IOperationBehavior Members

        public void AddBindingParameters(
            OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {}

        public void ApplyClientBehavior(
            OperationDescription operationDescription,
            ClientOperation clientOperation)
        {}

        public void ApplyDispatchBehavior(
            OperationDescription operationDescription,
            DispatchOperation dispatchOperation)
        {
            if (dispatchOperation == null)
            {
                throw new ArgumentNullException("dispatchOperation");
            }
            IOperationInvoker invoker = dispatchOperation.Invoker;
            dispatchOperation.Invoker = new AuthenticationOperationInvoker(invoker, ProjectNameIdx);
        }

        public void Validate(OperationDescription operationDescription)
        {}

        #endregion
    }
}
