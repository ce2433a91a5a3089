using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Message level
    /// </summary>
    public enum EMessageLevel
    {
        /// <summary>
        /// Info
        /// </summary>
        [Description("Info")] Info,

        /// <summary>
        /// Warning
        /// </summary>
        [Description("Warning")] Warn,

        /// <summary>
        /// Error
        /// </summary>
        [Description("Error")] Error,

        /// <summary>
        /// Fatal
        /// </summary>
        [Description("Fatal")] Fatal,

        [Description("Debug")] Debug,

        [Description("Message")] Message,

        [Description("Info")] Information = Info,

        [Description("Warning")] Warning = Warn,
    }
}
