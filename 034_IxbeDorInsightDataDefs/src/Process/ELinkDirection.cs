using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// Represents an enum that shows a direction of a link.
    /// </summary>
    [System.Flags]
    public enum ELinkDirection
    {
        /// <summary>
        /// A record with the process.
        /// </summary>
        [Description("->")]
        FromRecordToProcess = 0x1,
        /// <summary>
        /// A process with the record.
        /// </summary>
        [Description("<-")]
        FromProcessToRecord = 0x2,
        /// <summary>
        /// This is a two way direction -  to or from.
        /// </summary>
        [Description("<->")]
        Both = 0x3,

        // Names the service (012/035) reads
        Forward,
        Input,
        Output
    }
}
