/*
 * Per-series chart settings layered on the shared appearance: chart type, grouping, the Y axis the
 * series is drawn against and its front-to-back order. Per the descriptions, a series whose chart
 * type is Default falls back to the whole-component ChartView. All four values are plain fields
 * with no checks, and the DefaultValue attributes describe them without setting them.
 */
using IxbeDor.Insight.Common;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.ExtendedChart
{
	[DataContract]
	public class SeriesView : BaseSeriesView
	{
		#region Properties

		[DataMember]
		[DisplayName("Chart type")]
		[DefaultValue(EChartType.Default)]
		[Description("Select the chart type to apply to the given data series. Select \"Default\" to use the chart type used for the\u00A0entire component.")]
		public EChartType ChartType
		{
			get { return _chartType; }
			set { _chartType = value; }
		}

		[DataMember]
		[DisplayName("Points grouping type")]
		[DefaultValue(EGroupingType.None)]
		[Description("Select the points grouping type for the given data series.")]
		public EGroupingType GroupingType
		{
			get { return _groupingType; }
			set { _groupingType = value; }
		}

		/// <summary>
		/// The per-series uniqueness the description asks for is a convention for whoever
		/// configures the series; the property stores any int.
		/// </summary>
		[DataMember]
		[DisplayName("Y axis number")]
		[DefaultValue(0)]
		[Description("For charts with multiple data series, configure the Y axis for each series. The value must be unique for each series: for example, if you have two series, set \"0\" and \"1,\" respectively.")]
		public int YAxisNumber
		{
			get { return _yAxisNumber; }
            set { _yAxisNumber = value; }
		}

		[DataMember]
		[DisplayName("Z-index")]
		[DefaultValue(0)]
		[Description("Configure the display order for each series according to the Z-axis. Specify the number for each data series where the chart with the biggest number shows on top and goes front to back in descending order.")]
		public int ZIndex
		{
			get { return _zIndex; }
			set { _zIndex = value; }
		}

        #endregion

        #region Fields

        private EChartType _chartType;
        private EGroupingType _groupingType;
        /// <summary>
        /// Starts at 0, the first axis in the description's two-series example of 0 and 1.
        /// </summary>
        private int _yAxisNumber;
        /// <summary>
        /// Starts at 0; per the description, the largest value draws on top, so with values 0, 1
        /// and 2 the series with 2 is in front.
        /// </summary>
        private int _zIndex;

        #endregion
    }
}
