/*
 * Runs a Windows service that exposes database commands over .NET Remoting. On start it configures
 * log4net, registers a file-based settings manager, reads the port from those settings and
 * publishes DatabaseWrapper on a TCP channel. Each remote call passes a byte array through
 * DatabaseWrapper to ServerImpl and returns the byte array that ServerImpl produces.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using IxbeDor.Insight.Common;
using Ixbedor.Insight.BridgeService.Common;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;
using log4net;

namespace Ixbedor.Insight.BridgeService
{
    	/// <summary>
    	/// Remote endpoint, registered as a singleton, so one instance and its ServerImpl serve
    	/// every client call.
    	/// </summary>
    	internal class DatabaseWrapper : MarshalByRefObject, IBridgeService
		{
			readonly ServerImpl _impl = new ServerImpl();


			public byte[] DBWrapperMethod(byte[] message)
			{
                var logger = BridgeService._log;

				try
				{
					return _impl.DBWrapperMethod(message);
				}
				catch (Exception ex)
				{
					logger.Error("DBWrapperMethod failed", ex);
					// Rethrows the original exception, so the remote caller still receives the
					// failure after it has been logged.
					throw;
				}
			}
		}

    public class BridgeService : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        public static log4net.ILog _log = LogManager.GetLogger(typeof(BridgeService));

        public BridgeService()
        {
            InitializeComponent();

        }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        public static void StartService()
        {
            log4net.Config.XmlConfigurator.Configure();
            // This registration must come before the port lookup, which reads this settings
            // manager from GlobalServiceProvider.
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());

            // The same port RemoteObjectsWrapper clients take: setting BridgeServicePort.
            int actualPort = RemoteObjectsWrapper.GetBridgeServicePort(GlobalServiceProvider.GetService<ISettingsManager>());

            _log = LogManager.GetLogger(typeof(BridgeService));

            _log.Info("Bridge Service Starting");

            try
            {
                ChannelServices.RegisterChannel(new TcpChannel(actualPort), false);

                RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(DatabaseWrapper),
                typeof(IBridgeService).Name + ".rem",
                WellKnownObjectMode.Singleton);

                _log.Info("Bridge Service Started. Port = " + actualPort);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to start Bridge Service", ex);
            }

        }



        protected override void OnStop()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "BridgeService";
        }
    }
}
