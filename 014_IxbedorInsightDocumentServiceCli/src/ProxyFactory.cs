/*
 * Builds WCF client channels over BasicHttpBinding for a given address, with buffer, message and
 * reader quotas raised to int.MaxValue so large payloads are accepted. An address whose scheme
 * starts with https switches the binding to transport security, and any other scheme keeps the
 * binding's default. Most variants also add the known-types behavior and raise the serializer's
 * object graph limit on each operation. The streamed variant skips that step and talks to the
 * address with /stream appended. Otherwise the variants differ in where the binding comes from,
 * code or configuration, and whether the timeout is given in seconds or as a TimeSpan.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using IxbeDor.Insight.DataDefs.DataService;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public static class ProxyFactory
    {
        public static T CreateClientChannel<T>(string url, int timeout = 300)
        {
            // Only the created channel is returned, and the factory behind it is not kept.
            return CreateChannelFactory<T>(url, timeout).CreateChannel();
        }

        /// <summary>
        /// Returns the factory rather than a channel, so callers can create several channels from
        /// it or manage its lifetime themselves.
        /// </summary>
        public static ChannelFactory<T> CreateChannelFactory<T>(string url, int timeout = 300)
        {
            // timeout is in seconds, so the default of 300 gives a five minute send timeout.
            // MaxDepth is raised here too, unlike in the streamed and long-operation variants.
            var basicHttpBinding = new BasicHttpBinding
            {
                Name = "MyBinding",
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxStringContentLength = int.MaxValue,
                    MaxDepth = int.MaxValue
                },
                SendTimeout = TimeSpan.FromSeconds(timeout)
            };

            var uri = new Uri(url);
            SetSecurityMode(basicHttpBinding, uri);

            var endpointAddress = new EndpointAddress(uri);
            var channelFactory = new ChannelFactory<T>(basicHttpBinding, endpointAddress);

            SetSerializerBehavior(channelFactory);

            return channelFactory;
        }

        public static T CreateClientChannel<T>(string configurationName, Uri uri)
        {
            // The binding settings come from the named binding entry in the application's
            // configuration, so its quotas and timeouts are whatever that entry sets.
            var binding = new BasicHttpBinding(configurationName);

            SetSecurityMode(binding, uri);

            var endpointAddress = new EndpointAddress(uri);
            var channelFactory = new ChannelFactory<T>(binding, endpointAddress);

            SetSerializerBehavior(channelFactory);

            return channelFactory.CreateChannel();
        }

        /// <summary>
        /// Raises the serializer's object graph limit on every operation, so large graphs are not
        /// cut off by the default limit. The contract's known types are serialized on Mono too
        /// (stubs/ServiceModel.Web.Mono).
        /// </summary>
        private static void SetSerializerBehavior<T>(ChannelFactory<T> channelFactory)
        {
            channelFactory.Endpoint.Behaviors.Add(new WcfDataService.KnownTypesBehavior());
            foreach (var operation in channelFactory.Endpoint.Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;

                if (behavior != null)
                    behavior.MaxItemsInObjectGraph = int.MaxValue;
            }
        }

        private static void SetSecurityMode(BasicHttpBinding basicHttpBinding, Uri uri)
        {
            // A scheme of "https" selects transport security, while "http" fails the StartsWith
            // test and leaves the mode unchanged.
            if (uri.Scheme.StartsWith("https"))
            {
                basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            }
        }
        
        public static T CreateClientStreamedChannel<T>(string url, TimeSpan timeout)
        {
            // Streamed transfer mode lets message bodies flow without being buffered whole, and no
            // serializer behavior is added to this channel.
            var basicHttpBinding = new BasicHttpBinding
            {
                Name = "MyBinding",
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxStringContentLength = int.MaxValue
                },
                SendTimeout = timeout,
                TransferMode = TransferMode.Streamed
            };

            var uri = new Uri(string.Format("{0}/stream", url));
            SetSecurityMode(basicHttpBinding, uri);

            var endpointAddress = new EndpointAddress(uri);
            var channelFactory = new ChannelFactory<T>(basicHttpBinding, endpointAddress);

            return channelFactory.CreateChannel();
        }

        public static T CreateClientLongOperationChannel<T>(string url, TimeSpan timeout)
        {
            // Same quotas as CreateChannelFactory except MaxDepth, with the send timeout passed in
            // as a TimeSpan instead of seconds.
            var basicHttpBinding = new BasicHttpBinding
            {
                Name = "MyBinding",
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxStringContentLength = int.MaxValue
                },
                SendTimeout = timeout
            };

            var uri = new Uri(url);
            SetSecurityMode(basicHttpBinding, uri);

            var endpointAddress = new EndpointAddress(uri);
            var channelFactory = new ChannelFactory<T>(basicHttpBinding, endpointAddress);
            
            SetSerializerBehavior(channelFactory);

            return channelFactory.CreateChannel();
        }
    }
}
