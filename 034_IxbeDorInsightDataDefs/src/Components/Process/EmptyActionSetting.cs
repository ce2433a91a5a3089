using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace IxbeDor.Insight.DataDefs.Components.Process
{
    /// <summary>
    ///     Implementation of the setting of the empty action
    /// </summary>
    [DataContract]
    public class EmptyActionSetting : ProcessActionSetting
    {
        /// <summary>
        /// Fixes the action type to Empty, so a deserialized placeholder step keeps identifying as
        /// the empty action.
        /// </summary>
        public EmptyActionSetting() : base(EProcessActionType.Empty) { }
    }
}
