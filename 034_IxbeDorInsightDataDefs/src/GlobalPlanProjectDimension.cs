using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A dimension of a project offered for a node plan: its id, display name and type, and the
    /// documents (records, metric pools) that hold it. Two are equal when id, name and type match.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlobalPlanProjectDimension : IEquatable<GlobalPlanProjectDimension>
    {
        [DataMember]
        public string DimensionId { get; set; }

        [DataMember]
        public string DimensionName { get; set; }

        [DataMember]
        public ETypeKind? Type { get; set; }

        [DataMember]
        public Guid[] ContainingDocuments { get; set; }

        public bool Equals(GlobalPlanProjectDimension other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return DimensionId == other.DimensionId && DimensionName == other.DimensionName && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GlobalPlanProjectDimension);
        }

        public override int GetHashCode()
        {
            return (DimensionId ?? string.Empty).GetHashCode() ^ (DimensionName ?? string.Empty).GetHashCode() ^ Type.GetHashCode();
        }
    }
}
