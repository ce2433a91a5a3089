/*
 * Base for service proxies that runs every call through a retry loop. The constructor resolves a
 * long-operation timeout, asks the URL provider for an endpoint and builds two channels to it, one
 * with the long-operation timeout. Do and DoLong hand the chosen channel to the caller's delegate.
 * Connection, socket and timeout failures are logged, waited out for ten seconds and retried on
 * channels rebuilt from the provider. Service faults are rethrown unless a subclass's
 * ProcessException handles them, and there is no retry limit.
 */
using System;
using System.ServiceModel;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;

namespace Ixbedor.Insight.DocumentServiceClient
{
    /// <summary>
    /// WCF Client Base super class.
    /// ALL WCF Clients need to extend
    /// this class.
    /// </summary>
    public class InsightClientBase<TClient> where TClient : class
    {
        /// <summary>
        /// One logger per closed generic type, named after the proxy contract and shared by all
        /// instances for that contract.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TClient));

        readonly TimeSpan _timeout;

        protected TimeSpan Timeout
        {
            get { return _timeout; }
        }

        private TClient _client;
        private TClient _longOperationClient;
        private readonly IUrlProvider _provider;
        /// <summary>
        /// Endpoint the current channels were built for; it is passed back to the provider when
        /// they are rebuilt.
        /// </summary>
        private string _lastUrl;

        /// <summary>
        /// Do dot forget to explicitly specify long operation timeout in case of asynchronous operation
        /// </summary>
        public InsightClientBase(IUrlProvider provider, int longTimeOperationsTimeoutInSeconds = 0)
        {
            _provider = provider;
            // Zero means use the setting, and a missing setting leaves 300 seconds; for example, a
            // setting of "600" gives a ten-minute timeout.
            if (longTimeOperationsTimeoutInSeconds == 0)
            {
                string setting = SettingsManager.GetSetting("Insight.LongTimeOperationsTimeout");
                longTimeOperationsTimeoutInSeconds = 300;
                try
                {
                    if (setting != null)
                        longTimeOperationsTimeoutInSeconds = Int32.Parse(setting);
                }
                catch (Exception ex)
                {
                    // A non-numeric or out-of-range setting stops construction rather than falling
                    // back to the default.
                    throw new InvalidOperationException(string.Format("The 'LongTimeOperationsTimeout' attribute is invalid. The '{0}' value is invalid", setting), ex);
                }
            }
            _timeout = new TimeSpan(0, 0, longTimeOperationsTimeoutInSeconds);

            _lastUrl = provider.GetUrl();

            // Both channels target the same URL and are always rebuilt together.
            _client = ProxyFactory.CreateClientChannel<TClient>(_lastUrl, 300);
            _longOperationClient = ProxyFactory.CreateClientLongOperationChannel<TClient>(_lastUrl, _timeout);
        }

        /// <summary>
        /// Hook for fault details: returning true makes the loop retry the call, and false rethrows
        /// the fault. The default handles none.
        /// </summary>
        protected virtual bool ProcessException(ExceptionDetail detail)
        {
            return false;
        }

        protected void Do(Action<TClient> method, string methodName = null)
        {
            InternalDo(method, false, methodName: methodName);
        }

        /// <summary>
        /// Same as Do, but on the channel built with the long-operation timeout.
        /// </summary>
        protected void DoLong(Action<TClient> method, string methodName = null)
        {
            InternalDo(method, true, methodName: methodName);
        }

        /// <summary>
        /// Loops until the delegate returns or an exception that is not retried escapes. Catch
        /// order matters: typed faults derive from FaultException, which derives from
        /// CommunicationException, so moving the generic catches up would turn service faults into
        /// endless reconnect retries.
        /// </summary>
        private void InternalDo(Action<TClient> method, bool longDo, string methodName = null)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                Logger.Debug(">>>" + methodName);
            }

            // Set after a connectivity failure so the next pass rebuilds the channels. It is never
            // reset, so after one rebuild every later retry of this call rebuilds again.
            bool recreate = false;
            while (true)
            {
                try
                {
                    if (recreate)
                    {
                        ReCreateClient();
                    }

                    method(longDo ? _longOperationClient : _client);
                    return;
                }
                catch (EndpointNotFoundException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                catch (FaultException<WrongPasswordExceptionFault> ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                }
                catch (FaultException<ExceptionDetail> ex)
                {
                    Logger.Warn("Exception occured, try to relogin", ex);
                    if (!ProcessException(ex.Detail))
                        throw;
                }
                catch (FaultException<IxbeDorDBExceptionFault>)
                {
                    throw;
                }
                catch (FaultException<DbVersionExceptionFault>)
                {
                    throw;
                }
                catch (FaultException)
                {
                    throw;
                }
                catch (CommunicationException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                catch (TimeoutException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                finally
                {
                    if (!string.IsNullOrEmpty(methodName))
                    {
                        Logger.Debug("<<<" + methodName);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the provider for a URL given the one last used, then builds both channels anew for
        /// it.
        /// </summary>
        private void ReCreateClient()
        {
            _lastUrl = _provider.GetUrl(_lastUrl);
            _client = ProxyFactory.CreateClientChannel<TClient>(_lastUrl, 300);
            _longOperationClient = ProxyFactory.CreateClientLongOperationChannel<TClient>(_lastUrl, _timeout);
        }

        protected T Do<T>(Func<TClient, T> method, string methodName = null)
        {
            return InternalDo(method, false, methodName: methodName);
        }

        protected T DoLong<T>(Func<TClient, T> method, string methodName = null)
        {
            return InternalDo(method, true, methodName: methodName);
        }

        /// <summary>
        /// Mirrors the void InternalDo with the same retry and rethrow rules. Placing the two
        /// database fault catches before the ExceptionDetail one changes nothing, because they are
        /// unrelated fault types.
        /// </summary>
        private T InternalDo<T>(Func<TClient, T> method, bool longDo, string methodName = null)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                Logger.Debug(">>>" + methodName);
            }

            bool recreate = false;
            while (true)
            {
                try
                {
                    if (recreate)
                    {
                        ReCreateClient();
                    }

                    return method(longDo ? _longOperationClient : _client);
                }
                catch (EndpointNotFoundException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                catch (FaultException<WrongPasswordExceptionFault> ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                }
                catch (FaultException<IxbeDorDBExceptionFault>)
                {
                    throw;
                }
                catch (FaultException<DbVersionExceptionFault>)
                {
                    throw;
                }
                catch (FaultException<ExceptionDetail> ex)
                {
                    Logger.Warn("Exception occured, try to relogin", ex);
                    if (!ProcessException(ex.Detail))
                        throw;
                }
                catch (FaultException)
                {
                    throw;
                }
                catch (CommunicationException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                catch (TimeoutException ex)
                {
                    Logger.Warn(ex);
                    Thread.Sleep(10000);
                    recreate = true;
                }
                finally
                {
                    if (!string.IsNullOrEmpty(methodName))
                    {
                        Logger.Debug("<<<" + methodName);
                    }
                }
            }
        }
    }
}
