using System;
using System.ServiceModel;
using System.Threading;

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

            var settings = Settings.Default;
            var port = NodeConfiguration.ServicePort;
            using (var stop = new ManualResetEvent(false))
            using (var service = new NodeService())
            {
                var host = new ServiceHost(service);
                host.AddServiceEndpoint(typeof(INodeControl), new NetTcpBinding(settings.NodeControlConfiguration),
                    string.Format(settings.NodeControlMask, Host, port));
                host.AddServiceEndpoint(typeof(INodeData), new NetTcpBinding(settings.NodeDataConfiguration),
                    string.Format(settings.NodeDataMask, Host, port));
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
