using System.ServiceProcess;

namespace Ixbedor.Insight.BridgeService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Blocks while the service control manager hosts the service and returns after it
            // stops.
            ServiceBase.Run(new ServiceBase[] { new BridgeService() });
        }
    }
}
