/*
 * Wraps remote service calls with optional debug tracing and a single retry, and holds the timeout
 * that derived clients give their long-operation channels. The constructor settles the timeout
 * once. Each Do overload runs the call, and if it fails with a FaultException<ExceptionDetail> it
 * asks ProcessException whether the fault was handled. If so, it reruns the call once; otherwise
 * it rethrows. Derived clients override ProcessException to recover, for example by logging in
 * again.
 */
using System;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using log4net;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public class ClientBase 
    {
        readonly TimeSpan _timeout;
        private static readonly ILog logger = LogManager.GetLogger(typeof(ClientBase));
        protected TimeSpan Timeout
        {
            get { return _timeout; }
        }

        /// <summary>
        /// Zero means the timeout comes from settings; any other value is taken unchanged as
        /// seconds.
        /// </summary>
        public ClientBase(int longTimeOperationsTimeoutInSeconds = 0)
        {
            if (longTimeOperationsTimeoutInSeconds == 0)
            {
                string str = SettingsManager.GetSetting("Insight.LongTimeOperationsTimeout");
                // This is the default when the setting is missing or empty: 300 seconds, five
                // minutes. A setting of "600" gives ten minutes instead.
                longTimeOperationsTimeoutInSeconds = 300;
                try
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        longTimeOperationsTimeoutInSeconds = int.Parse(str);
                    }
                }
                catch (Exception e)
                {
                    // A non-integer setting such as "abc" stops construction instead of falling
                    // back to 300 seconds.
                    throw new InvalidOperationException(
                        string.Format(
                            "The 'LongTimeOperationsTimeout' attribute is invalid. The '{0}' value is invalid", str),
                                      e);
                }
            }
            _timeout = new TimeSpan(0, 0, longTimeOperationsTimeoutInSeconds);
        }

        /// <summary>
        /// Returning true tells Do the fault was dealt with and the call should run again; this
        /// base version never handles one.
        /// </summary>
        protected virtual bool ProcessException(ExceptionDetail detail)
        {
            return false;
        }

        protected virtual void Do(Action method, string methodName = null)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                logger.Debug(">>>" + methodName);
            }
            try
            {
                method();
                return;
            }
            catch (FaultException<ExceptionDetail> e)
            {
                logger.Warn("Exception occured, try to relogin", e);
                // The retry happens at most once: an exception from the second call is not caught
                // here and propagates, though finally still logs the exit.
                if (ProcessException(e.Detail))
                {
                    method();
                    return;
                }
                throw;
            }
            finally
            {
                if (!string.IsNullOrEmpty(methodName))
                {
                    logger.Debug("<<<" + methodName);
                }
            }
        }

        /// <summary>
        /// This follows the same flow as the void overload and returns the result of whichever
        /// attempt succeeds.
        /// </summary>
        protected virtual T Do<T>(Func<T> method, string methodName = null)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                logger.Debug(">>>" + methodName);
            }
            try
            {
                return method();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                logger.Warn("Exception occured, try to relogin", e);
                if (ProcessException(e.Detail))
                {
                    return method();
                }
                throw;
            }
            finally
            {
                if (!string.IsNullOrEmpty(methodName))
                {
                    logger.Debug("<<<" + methodName);
                }
            }
        }
    }
}
