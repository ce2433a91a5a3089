using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Map
{
    /// <summary>
    /// Map zoom limits: with the defaults, zoom runs from 0.2 to 3 in steps of 0.2 and starts at 1.
    /// </summary>
    [DataContract]
    public class MapScaleSettings
    {
        /// <summary>
        /// Gets or sets min scale rate.
        /// </summary>
        [DataMember]
        [DisplayName("Min scale rate")]
        public double MinScale { get; set; } = 0.2;

        /// <summary>
        /// Gets or sets max scale rate.
        /// </summary>
        [DataMember]
        [DisplayName("Max scale rate ")]
        public double MaxScale { get; set; } = 3;

        /// <summary>
        /// Gets or sets scale rate step.
        /// </summary>
        [DataMember]
        [DisplayName("Scale rate step")]
        public double ScaleStepValue { get; set; } = 0.2;

        /// <summary>
        /// Gets or sets default scale value.
        /// </summary>
        [DataMember]
        [DisplayName("Default rate value")]
        public double DefaultValue { get; set; } = 1;
    }
}
