/*
 * Gives a scatter chart's Y axis the same threshold-line settings as the Pareto axis, but with a
 * double position. Every property is marked [Browsable(false)], so the settings are serialized but
 * kept out of the property grid.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Chart
{
    /// <summary>
    /// YAxis for Scatter chart.
    /// </summary>
    [DataContract]
    public class ScatterYAxis : YAxis
    {
        #region Fields

        /// <summary>
        /// A double, unlike the Pareto axis's int, so a fractional position such as 12.5 is kept as
        /// is. It starts at 0.
        /// </summary>
        private double _thresholdLinePosition = 0;
        /// <summary>
        /// Style name, not a style object. The initializer repeats the [DefaultValue] on
        /// ThresholdLineStyle, and the two have to change together.
        /// </summary>
        private string _thresholdLineStyle = "Threshold line style";
        /// <summary>
        /// Starts as string.Empty, matching the [DefaultValue("")] declared on ThresholdLineLabel.
        /// </summary>
        private string _thresholdLineLabel = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets threshold line position.
        /// </summary>
        [DataMember]
        [DisplayName("Threshold position")]
        [DefaultValue(0)]
        [Browsable(false)]
        public double ThresholdLinePosition
        {
            get => _thresholdLinePosition;
            set => _thresholdLinePosition = value;
        }

        /// <summary>
        /// Gets or sets threshold line style.
        /// </summary>
        [DataMember]
        [DisplayName("Threshold style")]
        [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.BorderStyle)]
        [DefaultValue("Threshold line style")]
        [Browsable(false)]
        public string ThresholdLineStyle
        {
            get => _thresholdLineStyle;
            set => _thresholdLineStyle = value;
        }

        /// <summary>
        /// Gets or sets threshold line label.
        /// </summary>
        [DataMember]
        [DisplayName("Threshold label")]
        [DefaultValue("")]
        [Browsable(false)]
        public string ThresholdLineLabel
        {
            get => _thresholdLineLabel;
            set => _thresholdLineLabel = value;
        }
        #endregion
    }
}
