/*
 * Holds the appearance settings shared by the whole-chart view and the per-series views: whether
 * point marks are shown and where labels sit. Both are data-contract members that carry
 * property-grid metadata, and their starting values come from the field initializers below rather
 * than from DefaultValue attributes.
 */
using IxbeDor.Insight.Common;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.ExtendedChart
{
	[DataContract]
	public class BaseSeriesView
	{
		#region Properties

		[DataMember]
		[Category("Appearance")]
		[DisplayName("Show Point Marks")]
		[Description("Point marks show values on the data series and they are controlled by the overall chart setting \"Show Point Marks,\" which influences all the data series present in the component. If this setting is disabled for the chart, point marks are not shown anywhere. But if this setting is active for the\u00A0entire component, it is possible to disable it for any given data series manually on the property panel. Clear this check box for each series as required.")]
		public bool ShowPointMarks
		{
		    get { return _showPointMarks; }
		    set { _showPointMarks = value; }
		}

		[DataMember]
		[Category("Appearance")]
		[DisplayName("Label Display Mode")]
		[Description("You can select how to display labels in relation to the bars. Select the required type and enable the \"Override chart settings\" property to apply this choice.")]
		public ELabelDisplayMode LabelDisplayMode
		{
		    get { return _labelDisplayMode; }
		    set { _labelDisplayMode = value; }
		}

        #endregion

        #region Fields

        /// <summary>
        /// Starts true, so a new view shows point marks unless a caller clears them.
        /// </summary>
        private bool _showPointMarks = true;
        /// <summary>
        /// Starts at Auto; per the description, a chosen mode takes effect only together with the
        /// chart override setting.
        /// </summary>
        private ELabelDisplayMode _labelDisplayMode = ELabelDisplayMode.Auto;

        #endregion
	}
}
