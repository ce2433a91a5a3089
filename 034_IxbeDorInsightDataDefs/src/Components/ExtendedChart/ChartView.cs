/*
 * Whole-component chart settings that add chart type, point grouping and axis inversion to the
 * shared series appearance. Per the ChartType description, series whose own chart type is Default
 * take this one. ComponentToView builds instances of this class to describe each simple chart
 * component type.
 */
using IxbeDor.Insight.Common;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.ExtendedChart
{
	[DataContract]
	public class ChartView : BaseSeriesView
	{
		#region Properties

		[DataMember]
		[DisplayName("Chart type")]
		[DefaultValue(EChartType.Default)]
		[Description("Select the chart type for the entire component to apply to those data series that have \"Default\" set as the chart type.")]
		public EChartType ChartType
		{
		    get { return _chartType; }
		    set { _chartType = value; }
		}

		[DataMember]
		[DisplayName("Points grouping type")]
        [DefaultValue(EGroupingType.None)]
        [Description("Select the grouping style for your data. \"Grouped\" shows several columns grouped, \"Stacked\" displays all columns placed as slices one on another as a single stack, and \"100 % Stacked\" stretches the single stack to the chart width or height.")]
        public EGroupingType GroupingType
		{
		    get { return _groupingType; }
		    set { _groupingType = value; }
		}

		[DataMember]
		[DisplayName("Is inverted")]
		[DefaultValue(false)]
		[Description("Select this check box to invert the axis.")]
        public bool IsInverted
		{
		    get { return _isInverted; }
		    set { _isInverted = value; }
		}

        #endregion

        #region Fields

        /// <summary>
        /// The field has no initializer, so it starts at the enum's zero value; the DefaultValue
        /// attribute only informs designers and serializers and never sets the field.
        /// </summary>
        private EChartType _chartType;
        private EGroupingType _groupingType;
        /// <summary>
        /// Starts false, so a chart is not inverted unless this is set.
        /// </summary>
        private bool _isInverted;

        #endregion
    }
}
