/*
 * Wraps an operation invoker so the operation runs only for an authenticated caller. When a
 * project-name argument index is set, it also requires that the caller's user has a project of
 * that name. An unauthenticated call returns null without invoking the operation; on the async
 * path a completed marker result stands in, and InvokeEnd recognizes it. The identity comes from
 * ServiceSecurityContext.Current, which the provider attaches to the message when a session is
 * found.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace WcfDataService.Code.Security
{
    public sealed class AuthenticationOperationInvoker : IOperationInvoker
    {
        public AuthenticationOperationInvoker(IOperationInvoker baseOperationInvoker, Int32? projectNameIdx)
        {
            if (baseOperationInvoker == null)
            {
                throw new ArgumentNullException("baseOperationInvoker");
            }
            BaseOperationInvoker = baseOperationInvoker;
            ProjectNameIdx = projectNameIdx;
        }

        public Int32? ProjectNameIdx { get; set; }

        public IOperationInvoker BaseOperationInvoker { get; private set; }

        public Object[] AllocateInputs()
        {
            return BaseOperationInvoker.AllocateInputs();
        }

        public Object Invoke(Object instance, Object[] inputs, out Object[] outputs)
        {
            // With no authenticated identity the call yields null outputs and a null result; the
            // client receives the 401 reply that the inspector stored.
            if (!IsAuthorizedRequest)
            {
                outputs = null;
                return null;
            }
            // Project access is checked before the wrapped invoker runs, so a call naming a denied
            // project never reaches the operation.
            CheckProjectAccess(inputs);
            return BaseOperationInvoker.Invoke(instance, inputs, out outputs);
        }

        public IAsyncResult InvokeBegin(Object instance, Object[] inputs, AsyncCallback callback, Object state)
        {
            if (!IsAuthorizedRequest)
            {
                // A completed marker result makes InvokeEnd return null as well, since it checks for it.
                IAsyncResult unauthorizedResult = new UnauthorizedAsyncResult(state);
                if (callback != null)
                {
                    callback(unauthorizedResult);
                }
                return unauthorizedResult;
            }
            CheckProjectAccess(inputs);
            return BaseOperationInvoker.InvokeBegin(instance, inputs, callback, state);
        }

        public Object InvokeEnd(Object instance, out Object[] outputs, IAsyncResult result)
        {
            if (result == null || result is UnauthorizedAsyncResult)
            {
                outputs = null;
                return null;
            }
            return BaseOperationInvoker.InvokeEnd(instance, out outputs, result);
        }

        public Boolean IsSynchronous
        {
            get { return BaseOperationInvoker.IsSynchronous; }
        }

        #region Private members
        private Boolean IsAuthorizedRequest
        {
            get { return (ServiceSecurityContext.Current != null) && (ServiceSecurityContext.Current.PrimaryIdentity.IsAuthenticated); }
        }

        /// <summary>
        /// Runs only after IsAuthorizedRequest has passed, so the security context is present, and
        /// its primary identity is cast to User. Example: with index 1 and inputs {5, "Alpha"}, the
        /// call proceeds only if one of the user's projects is named "Alpha". The string comparison
        /// is ordinal and case-sensitive.
        /// </summary>
        private void CheckProjectAccess(object[] inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException("inputs");
            }
            if (ProjectNameIdx != null)
            {
                string projectName = (string)inputs[(ProjectNameIdx.Value)];
                User user = (User) ServiceSecurityContext.Current.PrimaryIdentity;
                // All on an empty project list is true, so a user with no projects is refused.
                if (user.Projects.All(item => item.Name != projectName))
                {
                    throw new WebFaultException<string>("project " + projectName + " isn' found or user doesn't have access to it", System.Net.HttpStatusCode.Unauthorized);
                }
            }
        }

        private sealed class UnauthorizedAsyncResult : IAsyncResult
        {
            private System.Threading.ManualResetEvent _waitHandle;

            public UnauthorizedAsyncResult(Object state)
            {
                AsyncState = state;
            }

            public Object AsyncState { get; private set; }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                // Created lazily and already signaled, so any wait on this result returns at once.
                get { return _waitHandle ?? (_waitHandle = new System.Threading.ManualResetEvent(true)); }
            }

            public Boolean CompletedSynchronously
            {
                get { return true; }
            }

            public Boolean IsCompleted
            {
                get { return true; }
            }
        }
        #endregion
    }
}
