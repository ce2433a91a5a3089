/*
 * Stores the serializable settings that both chart axes share: visibility, range, label layout,
 * tick spacing and style names. The KnownType attributes let the data-contract serializer accept
 * XAxis and YAxis instances wherever an AxisBase is declared.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Chart
{
    /// <summary>
    /// Settings shared by a chart's axes: range, labels, styles and ticks.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(XAxis))]
    [KnownType(typeof(YAxis))]
    public class AxisBase
    {
        /// <summary>
        /// ShowAxis and AutoRange are the only members that start true. All the others start at
        /// zero, false or null.
        /// </summary>
        [DataMember]
        public bool ShowAxis { get; set; } = true;

        [DataMember]
        public bool AutoRange { get; set; } = true;

        [DataMember]
        public double MinValue { get; set; }

        [DataMember]
        public double MaxValue { get; set; }

        [DataMember]
        public double LabelRotationAngle { get; set; }

        [DataMember]
        public bool AutoEllipsis { get; set; }

        [DataMember]
        public int MaxNumberOfCharacters { get; set; }

        [DataMember]
        public int MinorTickMultiplier { get; set; }

        [DataMember]
        public int PixelTickInterval { get; set; }

        [DataMember]
        public string AxisStyleName { get; set; }

        [DataMember]
        public string AxisLabelStyleName { get; set; }

        [DataMember]
        public string GridLineStyleName { get; set; }
    }
}
