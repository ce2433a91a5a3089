/*
 * Adds threshold-line settings to a Pareto chart's Y axis: a whole-number percentage position, a
 * border-style name and a label text. All three are plain data-contract properties backed by
 * fields, with no validation and no logic linking one property to another.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Chart
{
    /// <summary>
    /// YAxis for Pareto chart.
    /// </summary>
    [DataContract]
    public class ParetoYAxis : YAxis
    {
        #region Fields

        /// <summary>
        /// Stored as an int percentage, so 40 draws the line at the 40% level of the percentage
        /// bar. Nothing here limits it to 0–100, and 0 is both the initial value and the declared
        /// [DefaultValue].
        /// </summary>
        private int _thresholdLinePosition = 0;
        /// <summary>
        /// Holds a style name picked from the border-style combo, not a style object. The
        /// initializer must stay equal to the [DefaultValue] string on ThresholdLineStyle, or a new
        /// axis looks changed to tools that compare against it.
        /// </summary>
        private string _thresholdLineStyle = "Threshold line style";
        /// <summary>
        /// Starts empty rather than null on a constructed axis. DataContractSerializer skips field
        /// initializers, though, so a deserialized axis that lacks this member holds null.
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
        [Description("Set the level of the horizontal threshold line according to the percentage bar. For example, the value \"40\" means that the threshold line is drawn at the level of 40%.")]
        public int ThresholdLinePosition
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
        [Description("Select the style for the threshold line shown on the pareto chart. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]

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
        [Description("Define the label for the threshold line.")]
        public string ThresholdLineLabel
        {
            get => _thresholdLineLabel;
            set => _thresholdLineLabel = value;
        }
        #endregion
    }
}
