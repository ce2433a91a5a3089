using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Whether this Insight version may open a project, as sent to clients with a version fault.
    /// </summary>
    [DataContract]
    public class InsightVersionCheckResult
    {
        [DataMember]
        public InsightVersionCheckResultType ResultType { get; set; }

        /// <summary>
        /// The running Insight version.
        /// </summary>
        [DataMember]
        public string CurrentVersion { get; set; }

        /// <summary>
        /// The fix pack the project needs, when ResultType is NotSupportedFixPack.
        /// </summary>
        [DataMember]
        public string FixPackVersion { get; set; }

        /// <summary>
        /// A supported version may update the project; an unconfirmed one only when allowed.
        /// </summary>
        public bool IsUpdatePossible(bool allowUnconfirmedSupport)
        {
            return ResultType == InsightVersionCheckResultType.SupportedVersion ||
                   (allowUnconfirmedSupport && ResultType == InsightVersionCheckResultType.UnconfirmedSupport);
        }

        public override string ToString()
        {
            switch (ResultType)
            {
                case InsightVersionCheckResultType.SupportedVersion:
                    return $"Insight version '{CurrentVersion}' is supported.";
                case InsightVersionCheckResultType.NotSupportedFixPack:
                    return $"Insight version '{CurrentVersion}' is not supported. Please install fix pack '{FixPackVersion}'.";
                case InsightVersionCheckResultType.UnconfirmedSupport:
                    return $"Support of Insight version '{CurrentVersion}' is not confirmed.";
                default:
                    return $"Insight version '{CurrentVersion}' is not supported.";
            }
        }
    }
}
