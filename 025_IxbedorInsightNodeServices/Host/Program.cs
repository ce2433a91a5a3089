using System;
using System.ServiceModel;
using System.Threading;

using IxbeDor.Insight.Common;
using Ixbedor.Insight.Node.Services.Properties;

namespace Ixbedor.Insight.Node.Services.Host
{
    /// <summary>
    /// Start of the node service: creates NodeService and opens its INodeControl and INodeData
    /// endpoints on 127.0.0.1 at the port NodeConfiguration computes; the endpoint addresses and
    /// bindings come from the service settings in App.config. Runs until Ctrl+C (SIGINT).
    /// </summary>
    internal static class Program
    {
        private const string Host = "127.0.0.1";

        private static int Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());

            var settings = Settings.Default;
            var port = NodeConfiguration.ServicePort;
            using (var stop = new ManualResetEvent(false))
            using (var service = new NodeService())
            {
                var host = new ServiceHost(service);
                // Both endpoints listen on one socket, so with one binding (Mono's net.tcp gives each
                // listen address its own socket); messages reach their endpoint by the address they
                // are sent to. NodeDataConfiguration names the same binding settings.
                var listenUri = new Uri(string.Format("net.tcp://{0}:{1}/", Host, port));
                var binding = new NetTcpBinding(settings.NodeControlConfiguration);
                host.AddServiceEndpoint(typeof(INodeControl), binding,
                    string.Format(settings.NodeControlMask, Host, port), listenUri);
                host.AddServiceEndpoint(typeof(INodeData), binding,
                    string.Format(settings.NodeDataMask, Host, port), listenUri);
                host.Open();

                foreach (var endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine("Node service listening: {0} ({1})", endpoint.Address, endpoint.Contract.Name);
                }

                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();

                host.Close();
            }

            return 0;
        }
    }
}
