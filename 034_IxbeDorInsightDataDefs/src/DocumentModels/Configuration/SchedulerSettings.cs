/*
 * Immutable holder pairing a required scheduler configuration with a host and port. Host and port
 * are stored without any checks.
 */
using System;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    public sealed class SchedulerSettings
    {
        public SchedulerSettings(SchedulerConfiguration configuration, string host, int port)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            this.Configuration = configuration;
            this.Host = host;
            this.Port = port;
        }

        public SchedulerConfiguration Configuration { get; }
        
        public string Host { get; }
        
        public int Port { get; }
    }
}
