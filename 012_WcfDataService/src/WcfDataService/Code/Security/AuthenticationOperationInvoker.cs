/*
 * Wraps the operation's original invoker and gates each call on the current security context:
 * calls without an authenticated primary identity return null without running the operation, and
 * authenticated calls may also have to name a project the user belongs to. For unauthenticated
 * calls the message inspector has already produced a 401 reply as correlation state, and that
 * reply replaces whatever this invoker returns. The synchronous and asynchronous paths apply the
 * same checks; the asynchronous path marks a refused call with a private completed result so
 * InvokeEnd can recognize it.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Provides custom implementation of the operation invoker.
    /// </summary>
    public sealed class AuthenticationOperationInvoker : IOperationInvoker
    {
        public AuthenticationOperationInvoker(IOperationInvoker baseOperationInvoker, int? projectNameIdx)
        {
            if (baseOperationInvoker == null)
            {
                throw new ArgumentNullException("baseOperationInvoker");
            }
            BaseOperationInvoker = baseOperationInvoker;
            ProjectNameIdx = projectNameIdx;
        }

        public int? ProjectNameIdx { get; set; }

        public IOperationInvoker BaseOperationInvoker { get; private set; }


        #region IOperationInvoker Members

        public object[] AllocateInputs()
        {
            return BaseOperationInvoker.AllocateInputs();
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            if (!IsAuthorizedRequest)
            {
                outputs = null;
                return null;
            }
            CheckProjectAccess(inputs);
            return BaseOperationInvoker.Invoke(instance, inputs, out outputs);
        }

        public IAsyncResult InvokeBegin(
            object instance, object[] inputs, AsyncCallback callback, object state)
        {
            // Returning a completed result here makes InvokeEnd answer it with null outputs.
            if (!IsAuthorizedRequest)
            {
                IAsyncResult completed = new CompletedAsyncResult(state);
                // The callback runs before returning, as the async pattern expects for a result
                // that completed synchronously.
                if (callback != null)
                {
                    callback(completed);
                }
                return completed;
            }
            CheckProjectAccess(inputs);
            return BaseOperationInvoker.InvokeBegin(instance, inputs, callback, state);
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            // Matches the completed IAsyncResult from InvokeBegin for unauthenticated requests.
            if (result is CompletedAsyncResult)
            {
                outputs = null;
                return null;
            }
            return BaseOperationInvoker.InvokeEnd(instance, out outputs, result);
        }

        public bool IsSynchronous
        {
            get { return BaseOperationInvoker.IsSynchronous; }
        }

        #endregion

        private sealed class CompletedAsyncResult : IAsyncResult
        {
            private readonly object _state;
            /// <summary>
            /// Created already signaled so anything waiting on the handle returns at once.
            /// </summary>
            private readonly ManualResetEvent _waitHandle = new ManualResetEvent(true);

            public CompletedAsyncResult(object state)
            {
                _state = state;
            }

            public object AsyncState { get { return _state; } }
            public WaitHandle AsyncWaitHandle { get { return _waitHandle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        private bool IsAuthorizedRequest
        {
            // Current comes from the incoming message's security property, which
            // AuthenticationProvider.Authenticate sets only when the login service returns a
            // session.
            get { return (ServiceSecurityContext.Current != null) && ServiceSecurityContext.Current.PrimaryIdentity.IsAuthenticated; }
        }

        private void CheckProjectAccess(object[] inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException("inputs");
            }
            if (ProjectNameIdx.HasValue)
            {
                string projectName = (string)inputs[ProjectNameIdx.Value];
                
                // PrimaryIdentity is the User that SessionAuthorizationPolicy puts in the
                // Identities list. All over an empty Projects collection is true, so a user with
                // no projects is refused. Names compare case-sensitively. Example: ProjectNameIdx
                // 1, inputs {5, "alpha"}, Projects named "beta" and "gamma": no name matches, so
                // the call fails with 401 before the base invoker runs.
                if (((User)ServiceSecurityContext.Current.PrimaryIdentity).Projects.All(item => item.Name != projectName))
                {
                    throw new WebFaultException<string>(
                        "project " + projectName + " isn' found or user doesn't have access to it", HttpStatusCode.Unauthorized);
                }
            }
        }
    } 
}
