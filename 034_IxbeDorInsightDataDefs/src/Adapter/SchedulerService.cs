using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Service action
    /// </summary>
    [Serializable]
    [DataContract]
    public enum SchedulerServiceAction
    {
        /// <summary>
        /// Starts the scheduler service.
        /// </summary>
        [EnumMember] Start,

        /// <summary>
        /// Stops the scheduler service.
        /// </summary>
        [EnumMember] Stop,

        /// <summary>
        /// Restart is a separate action, so callers do not have to send Stop followed by Start.
        /// </summary>
        [EnumMember] Restart,

        // Names the service (012/035) reads
        [EnumMember]
        Reset
    }

    /// <summary>
    /// Scheduling type states
    /// </summary>
    [Serializable]
    [DataContract]
    public enum SchedulingType
    {
        /// <summary>
        /// Triggering is off.
        /// </summary>
        [EnumMember] Off,

        /// <summary>
        /// Run at every specific period of time
        /// </summary>
        [EnumMember] Interval,

        /// <summary>
        /// Run at a specific time
        /// </summary>
        [EnumMember] InTime,

        // Names the service (012/035) reads
        [EnumMember]
        EveryDay,
        [EnumMember]
        Manual,
        [EnumMember]
        Polling,
        [EnumMember]
        TimesADay
    }
}
