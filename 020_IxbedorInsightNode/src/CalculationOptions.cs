/*
 * Serializable calculation settings: a plan key and a logging flag, each left out of the
 * serialized form when it holds its default value.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
namespace Ixbedor.Insight.Node
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class CalculationOptions
    {
        [DataMember(Name = "PlanKey", EmitDefaultValue = false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string planKey;

        public string PlanKey
        {
            [DebuggerStepThrough]
            get { return planKey ?? string.Empty; }
            // Empty and null are both stored as null, so an empty key is not serialized and the
            // getter returns an empty string rather than null.
            set { planKey = !string.IsNullOrEmpty(value) ? value : null; }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IsLoggingEnabled { get; set; }
    }
}
