/*
 * Builds the component data service channel that the DataServiceProxy base wraps. It targets the
 * configured data service URL and attaches a behavior that adds the browser's IP to every outgoing
 * call.
 */
using System.ServiceModel;
using IxbeDor.Insight.DataDefs;
using Ixbedor.Insight.DocumentServiceClient;

namespace Insight.DashboardSystem
{
    public class DashboardDataServiceProxy : DataServiceProxy
    {
        public DashboardDataServiceProxy()
            : base(CreateProxy())
        {
        }

        private static IComponentDataService CreateProxy()
        {
            var factory = ProxyFactory.CreateChannelFactory<IComponentDataService>(
                                ServiceUrl.GetDataServiceUrl(), 300);
            factory.Endpoint.Behaviors.Add(new ForwardingClientIpBehavior());
            return factory.CreateChannel();
        }
    }
}
