/*
 * Picks an instance of the InsightWebRole role at random and builds service and page URLs from its
 * internal endpoint. GetEndpoint does the choosing, and every URL method goes through it; only
 * GetDataServiceUrl passes a previous URL, whose host is then avoided when another instance
 * exists.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace Ixbedor.Insight.AzureCommon
{
    public static class RoleEnviromentHelper
    {
        private const string EndpointName = "InternalHttp1";
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(RoleEnviromentHelper));

        public static IPEndPoint GetEndpoint(string lastValue = null)
        {
            // Throws CommunicationException when the role is missing or has no instances, so the
            // random pick below never runs on an empty list.
            if (!RoleEnvironment.Roles.ContainsKey("InsightWebRole") || RoleEnvironment.Roles["InsightWebRole"].Instances.Count == 0)
            {
                throw new CommunicationException("No instances of InsightWebRole found");
            }

            var role = RoleEnvironment.Roles["InsightWebRole"];
            var rnd = new Random();
            var instances = role.Instances;

            _logger.Debug($"Role found and contains {instances.Count} instances");

            // With a previous URL and more than one instance, instances whose address equals that
            // URL's host are dropped so a retry lands elsewhere; with 3 instances and one
            // matching, the pick is between the other 2.
            if (!string.IsNullOrEmpty(lastValue) && instances.Count > 1)
            {
                // Any failure in here, such as a lastValue that is not an absolute URI, is
                // swallowed and the unfiltered list is used.
                try
                {
                    var lastUrl = new Uri(lastValue, UriKind.Absolute);
                    var host = lastUrl.Host;
                    var port = lastUrl.Port;

                    _logger.Debug(string.Join(", ", role.Instances.Select(instance => $"{instance.InstanceEndpoints[EndpointName].IPEndpoint.Address}:{instance.InstanceEndpoints[EndpointName].IPEndpoint.Port}")));
                    _logger.Debug($"Last url {lastValue} host={host} port={port}");

                    instances = role
                        .Instances
                        .Where(instance => instance.InstanceEndpoints[EndpointName].IPEndpoint.Address.ToString() != host)
                        .ToReadOnlyList();

                    // If every instance shares that host, the full list is restored so there is
                    // still something to pick.
                    if (instances.Count == 0)
                    {
                        _logger.Debug("After filtering we have 0 instances");
                        instances = role.Instances;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Next(count) yields 0 to count-1, so the index always falls inside the list.
            var index = rnd.Next(instances.Count);
            _logger.Debug($"Trying to get instance with index {index} from list contains {instances.Count} instances");
            var dataServiceExternalEndpoint = instances[index].InstanceEndpoints[EndpointName];

            _logger.Debug($"Total instance count {role.Instances.Count} Instance count after filter {instances.Count} Instance selected {dataServiceExternalEndpoint.IPEndpoint.Address}:{dataServiceExternalEndpoint.IPEndpoint.Port}");

            return dataServiceExternalEndpoint.IPEndpoint;
        }

        public static string GetDataServiceUrl(string lastValue = null)
        {
            var dataServiceExternalEndpoint = GetEndpoint(lastValue);

            return string.Format("http://{0}:{1}/WCFDataService/DataService.svc", dataServiceExternalEndpoint.Address, dataServiceExternalEndpoint.Port);
        }

        public static string GetDataFileProcessorServiceUrl()
        {
            var dataServiceExternalEndpoint = GetEndpoint();

            return string.Format("http://{0}:{1}/DataFileProcessorService/DataService.svc", dataServiceExternalEndpoint.Address, dataServiceExternalEndpoint.Port);
        }


        public static string GetStudioUrl()
        {
            var dataServiceExternalEndpoint = GetEndpoint();

            return string.Format("http://{0}:{1}/Insight/Studio/default.aspx", dataServiceExternalEndpoint.Address, dataServiceExternalEndpoint.Port);
        }

        public static string GetViewUrl()
        {
            var externalEndpoint = GetEndpoint();

            try
            {
                // Keeps only the path of the ViewerUrl setting and puts the chosen instance's
                // address in front with https and no port; if the setting is missing or not a
                // valid URI, the Uri constructor throws and the default View path is used.
                var uri = new Uri(System.Web.Configuration.WebConfigurationManager.AppSettings["ViewerUrl"]);
                return $"https://{externalEndpoint.Address}{uri.AbsolutePath}";
            }
            catch
            {
                return $"https://{externalEndpoint.Address}/Insight/View/default.aspx";
            }
        }
    }
}
