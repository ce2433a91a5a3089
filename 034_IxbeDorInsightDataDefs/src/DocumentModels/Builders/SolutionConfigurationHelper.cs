namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    /// <summary>
    /// Ports of the services of a solution.
    /// </summary>
    public static class SolutionConfigurationHelper
    {
        /// <summary>
        /// The scheduler's port before it moved; configurations that still name it get the
        /// current one.
        /// </summary>
        public const int OldSchedulerPort = 13501;

        public const int SchedulerPort = 13562;

        /// <summary>
        /// The configured scheduler port, the old default mapped to the current default.
        /// </summary>
        public static int GetPort(int configuredPort)
        {
            return configuredPort == OldSchedulerPort ? SchedulerPort : configuredPort;
        }
    }
}
