/*
 * Replaces an operation's dispatch invoker with an AuthenticationOperationInvoker. The wrapper
 * holds the original invoker and the index of the operation's project-name argument, or null when
 * the operation has none.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.Security
{
    public class AuthenticationOperationBehavior : IOperationBehavior
    {
        public AuthenticationOperationBehavior(int? projectNameIdx)
        {
            ProjectNameIdx = projectNameIdx;
        }

        public Int32? ProjectNameIdx { get; set; }

        #region Implementation of IOperationBehavior

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            if (dispatchOperation == null)
            {
                throw new ArgumentNullException("dispatchOperation");
            }
            IOperationInvoker operationInvoker = dispatchOperation.Invoker;
            // The original invoker is kept inside the wrapper, which delegates to it only after
            // its own checks pass; the wrapper's constructor throws if given a null invoker.
            dispatchOperation.Invoker = new AuthenticationOperationInvoker(operationInvoker, ProjectNameIdx);
        }

        public void Validate(OperationDescription operationDescription) { }

        #endregion
    }
}
