/*
 * Component kinds as a Translatable data-contract enum. Only ExtendedChart has an explicit value,
 * so every other member's number is its position: FileUploader is 85, None 118 and MetricSubTotal
 * 134. Inserting or reordering a member shifts every later number, which matters wherever the
 * integer is stored or cast. Data-contract serialization writes the member name instead, so
 * renaming a member changes the wire text. Members up to FileUploader carry a Description text;
 * the members that follow it carry none.
 */
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	[Translatable]
	public enum EComponentType
	{
		/// <summary>
		/// This is the only explicit value. Because it is 0, it is what default(EComponentType) and
		/// any unset field of this type hold, not None.
		/// </summary>
		[Description("Extended chart")]
		[EnumMember]
		ExtendedChart = 0,

		[Description("Area")]
		[EnumMember]
		Area,

		[Description("Area range")]
		[EnumMember]
		AreaRange,

		[Description("Inverted area")]
		[EnumMember]
		InvertedArea,

		[Description("Bar")]
		[EnumMember]
		Bar,

		[Description("Range bar")]
		[EnumMember]
		RangeBar,

		[Description("Group bar")]
		[EnumMember]
		GroupBar,

		[Description("Line")]
		[EnumMember]
		Line,

		[Description("Chart with range")]
		[EnumMember]
		ChartWithRange,

		[Description("Spline")]
		[EnumMember]
		Spline,

		[Description("Inverted spline")]
		[EnumMember]
		InvertedSpline,

		[Description("Spline area")]
		[EnumMember]
		SplineArea,

		[Description("Stacked area")]
		[EnumMember]
		StackedArea,

		/// <summary>
		/// The "100%" appears only in the Description. The member name ends in 100 because a C#
		/// identifier cannot contain "%".
		/// </summary>
		[Description("Stacked area 100%")]
		[EnumMember]
		StackedArea100,

		[Description("Stacked bar")]
		[EnumMember]
		StackedBar,

		[Description("Stacked bar 100%")]
		[EnumMember]
		StackedBar100,

		[Description("Stacked line")]
		[EnumMember]
		StackedLine,

		[Description("Stacked spline")]
		[EnumMember]
		StackedSpline,

		[Description("Stacked spline area")]
		[EnumMember]
		StackedSplineArea,

		[Description("Stacked spline area 100%")]
		[EnumMember]
		StackedSplineArea100,

		[Description("Range")]
		[EnumMember]
		Range,

		[Description("Spline range")]
		[EnumMember]
		SplineRange,

		[Description("Candle stick")]
		[EnumMember]
		CandleStick,

		[Description("Stick")]
		[EnumMember]
		Stick,

		[Description("Horizontal bar")]
		[EnumMember]
		HorizontalBar,

		[Description("Horizontal range bar")]
		[EnumMember]
		HorizontalRangeBar,

		[Description("Horizontal group bar")]
		[EnumMember]
		HorizontalGroupBar,

		[Description("Horizontal stacked bar")]
		[EnumMember]
		HorizontalStackedBar,

		[Description("Horizontal stacked bar 100%")]
		[EnumMember]
		HorizontalStackedBar100,

		[Description("Pareto")]
		[EnumMember]
		Pareto,

		[Description("Process control")]
		[EnumMember]
		ProcessControl,

		[Description("Waterfall")]
		[EnumMember]
		Waterfall,

		[Description("Pyramid")]
		[EnumMember]
		Pyramid,

		[Description("Funnel")]
		[EnumMember]
		Funnel,

		[Description("Box plot")]
		[EnumMember]
		BoxPlot,

		/// <summary>
		/// Here and on Doughnut below, the Description does not echo the member name. Matching a
		/// label against a name would pair "Donut semi circle" with PieSemiCircle and "Donut" with
		/// Doughnut, not by spelling.
		/// </summary>
		[Description("Donut semi circle")]
		[EnumMember]
		PieSemiCircle,

		[Description("Donut")]
		[EnumMember]
		Doughnut,
		
		[Description("Pie")]
		[EnumMember]
		Pie,

		[Description("Traffic light")]
		[EnumMember]
		TrafficLight,

		[Description("Bubble")]
		[EnumMember]
		Bubble,

		[Description("Scatter")]
		[EnumMember]
		Scatter,

		[Description("Metric grid")]
		[EnumMember]
		MetricGrid,

		[Description("Record grid")]
		[EnumMember]
		RecordGrid,

		[Description("Linear Gauge")]
		[EnumMember]
		LinearGauge,

		[Description("Dial Gauge")]
		[EnumMember]
		DialGauge,

		[Description("Map pin")]
		[EnumMember]
		MapPin,

		[Description("Map")]
		[EnumMember]
		Map,

		[Description("Record time")]
		[EnumMember]
		RecordTime,

		[Description("Swimlane")]
		[EnumMember]
		Swimlane,

		[Description("Process chart")]
		[EnumMember]
		ProcessChart,

		[Description("Process aging chart")]
		[EnumMember]
		ProcessAgingChart,

		[Description("Process step chart")]
		[EnumMember]
		ProcessStepChart,

		[Description("Process grid")]
		[EnumMember]
		ProcessGrid,

		[Description("View")]
		[EnumMember]
		View,

		[Description("Label")]
		[EnumMember]
		Label,

		[Description("Image")]
		[EnumMember]
		Image,

		[Description("Button")]
		[EnumMember]
		Button,

		[Description("View holder")]
		[EnumMember]
		ViewHolder,

		[Description("Menu")]
		[EnumMember]
		Menu,

		/// <summary>
		/// Driver, TimeDriver, PeriodDriver and ParameterDriver are labelled as filters in their
		/// Description texts. Their names still say Driver, and the name is what data-contract
		/// serialization writes.
		/// </summary>
		[Description("Filter")]
		[EnumMember]
		Driver,

		[Description("Time filter")]
		[EnumMember]
		TimeDriver,

		[Description("Period filter")]
		[EnumMember]
		PeriodDriver,

		[Description("Parameter filter")]
		[EnumMember]
		ParameterDriver,

		[Description("Global filters")]
		[EnumMember]
		GlobalFilters,

		[Description("Time window")]
		[EnumMember]
		TimeWindow,

		[Description("Entity driver")]
		[EnumMember]
		EntityDriver,

		[Description("Alerts Grid")]
		[EnumMember]
		AlertsGrid,

		[Description("Alert Messages Grid")]
		[EnumMember]
		AlertMessagesGrid,

		[Description("Marker Grid")]
		[EnumMember]
		MarkerGrid,

		[Description("Aggregation driver")]
		[EnumMember]
		AggregationDriver,

		[Description("Search panel")]
		[EnumMember]
		SearchPanel,

		[Description("Record form")]
		[EnumMember]
		RecordForm,

		[Description("Sparkline")]
		[EnumMember]
		SparkLine,

		[Description("UI Line")]
		[EnumMember]
		UILine,

		[Description("Regression")]
		[EnumMember]
		Regression,

		[Description("Tree map")]
		[EnumMember]
		TreeMap,

		[Description("Log viewer")]
		[EnumMember]
		LogViewer,

		[Description("Reports self-subscription")]
		[EnumMember]
		ReportSelfSubscription,

		[Description("Language selection")]
		[EnumMember]
		LanguageSelection,

		[Description("Trellis chart")]
		[EnumMember]
		TrellisChart,

		[Description("Process trellis chart")]
		[EnumMember]
		ProcessTrellisChart,

		[Description("Polar line")]
		[EnumMember]
		PolarChartLine,

		[Description("Polar area")]
		[EnumMember]
		PolarChartArea,

		[Description("Polar column")]
		[EnumMember]
		PolarChartColumn,

		[Description("Polar scatter")]
		[EnumMember]
		PolarChartScatter,

		/// <summary>
		/// FileUploader is the last member with a Description and holds value 85. The members after
		/// it continue from 86 with ActiveProcessComponent.
		/// </summary>
		[Description("File uploader")]
		[EnumMember]
		FileUploader,

		// Names the service (012/035) reads
		[EnumMember]
		ActiveProcessComponent,
		[EnumMember]
		ActivityTimeline,
		[EnumMember]
		AdvancedDriver,
		[EnumMember]
		AiCorrelationMatrixChart,
		[EnumMember]
		AiDatetimeDriver,
		[EnumMember]
		AiEntityDriver,
		[EnumMember]
		AiEntityFilter,
		[EnumMember]
		AiGlobalFiltersComponent,
		[EnumMember]
		AiLabel,
		[EnumMember]
		AiMap,
		[EnumMember]
		AiNumericDriver,
		[EnumMember]
		AiParameterFilter,
		[EnumMember]
		AiPicture,
		[EnumMember]
		AiSection,
		[EnumMember]
		AiStatisticsComponent,
		[EnumMember]
		AiStringDriver,
		[EnumMember]
		AiUIComponent,
		[EnumMember]
		AiView,
		[EnumMember]
		AiWhiskerDotPlotChart,
		[EnumMember]
		AiWindRoseChart,
		/// <summary>
		/// All is an ordinary member with value 106, not a combination of the others, because this
		/// enum has no Flags attribute.
		/// </summary>
		[EnumMember]
		All,
		[EnumMember]
		BasicGrid,
		[EnumMember]
		Chart,
		[EnumMember]
		ComparativeScatterBubblePlot,
		[EnumMember]
		DataGrid,
		[EnumMember]
		DiagramGrid,
		[EnumMember]
		DropDownDriver,
		[EnumMember]
		Grid,
		[EnumMember]
		ListDriver,
		/// <summary>
		/// EnumMember without a Value serializes the declared name, so these upper-case names such
		/// as METRIC_DRIVER_PERIODS are written exactly as spelled.
		/// </summary>
		[EnumMember]
		METRIC_DRIVER_PERIODS,
		[EnumMember]
		METRIC_DRIVER_TIME,
		[EnumMember]
		METRIC_TIME_WINDOW,
		/// <summary>
		/// None has value 118, not 0. A zero or default value therefore means ExtendedChart, never
		/// None.
		/// </summary>
		[EnumMember]
		None,
		[EnumMember]
		OLAP_PIVOT,
		[EnumMember]
		OneDHistogram,
		[EnumMember]
		Process,
		[EnumMember]
		ProcessCharacteristics,
		[EnumMember]
		ProcessPerformance,
		[EnumMember]
		ProcessSwimLane,
		[EnumMember]
		RangeFilter,
		[EnumMember]
		Record,
		[EnumMember]
		RecordImage,
		[EnumMember]
		SaAnalysis,
		[EnumMember]
		ScatterChart,
		[EnumMember]
		TabularFilter,
		[EnumMember]
		TimeFilter,
		[EnumMember]
		TimeSeriesChart,
		[EnumMember]
		TreeViewFilter,
		/// <summary>
		/// MetricSubTotal is the last member, with value 134. Adding new members after it keeps
		/// every existing number unchanged.
		/// </summary>
		[EnumMember]
		MetricSubTotal
	}
}
