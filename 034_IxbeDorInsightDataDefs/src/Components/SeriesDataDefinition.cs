using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.TypeUtils;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components
{
	/// <summary>
	/// Every flag starts off except IsMandatory, which starts true. Painting items, filter, spark
	/// and bullet settings exist on a new series whatever CellType says. After
	/// DataContractSerializer reads data that lacks them, they can be null.
	/// </summary>
	[DataContract]
	public class SeriesDataDefinition
	{
		#region Private members
		/// <summary>
		/// The moving average period and the history duration both start from a count of 1 with
		/// ETimeInterval.Day1, though they are built in different ways.
		/// </summary>
		private DateTimeDuration _movingAveragePeriod = new DateTimeDuration(1, ETimeInterval.Day1);
		private bool _movingAverage;
		private bool _showHistory;
		private bool _cumulative;
		private bool _trendline;
		/// <summary>
		/// Zero by default; there is no range check.
		/// </summary>
		private int _trendlineProject;
		private bool _historyDeltaFromOriginal;
		private bool _historyPercentFromOriginal;
		private DateTimeDuration _historyDuration = new DateTimeDuration { IntervalCount = 1, IntervalType = ETimeInterval.Day1 };
		private bool _displayHistoricDelta;
		private bool _displayHistoricDataAsPercentage;
		/// <summary>
		/// AbsentFixedValue is kept as text and goes through the localization converter when
		/// written as JSON.
		/// </summary>
		private EAbsentValuesFillType _absentValuesFillType = EAbsentValuesFillType.None;
		private string _absentFixedValue = string.Empty;
		private bool _displayPercentOfTotal;
		private bool _useSummary;
		/// <summary>
		/// Holds the zero value of ESummaryType until set, and UseSummary starts false.
		/// </summary>
		private ESummaryType _summaryType;
		private bool _isMandatory = true;
		private List<CellPaintingItem> _cellPaintingItems = new List<CellPaintingItem>();
		private FilterItem _filterItem = new FilterItem();
		private SparkSettings _sparkSettings = new SparkSettings();
		private ECellType _cellType = ECellType.Simple;
		private BulletSettings _bulletSettings = new BulletSettings();
		#endregion

		#region Properties

		/// <summary>
		/// Moving average period.
		/// </summary>
		[DataMember]
		[DisplayName("Moving average period")]
		public DateTimeDuration MovingAveragePeriod
		{
			get { return _movingAveragePeriod; }
			set { _movingAveragePeriod = value; }
		}

		/// <summary>
		/// Determines if series will be calculated as a moving average.
		/// </summary>
		[DataMember]
		[DisplayName("Moving average")]
		public bool MovingAverage
		{
			get { return _movingAverage; }
			set { _movingAverage = value; }
		}

		/// <summary>
		/// Determines if series is a trendline.
		/// </summary>
		[DataMember]
		[DisplayName("Show as trendline")]
		public bool Trendline
		{
			get { return _trendline; }
			set { _trendline = value; }
		}

		/// <summary>
		/// Determines how far the trendline will project.
		/// </summary>
		[DataMember]
		[DisplayName("Trendline project")]
		public int TrendlineProject
		{
			get { return _trendlineProject; }
			set { _trendlineProject = value; }
		}

		/// <summary>
		/// If true then the aggregation will be performed by corresponding <see cref="SummaryType"/>.
		/// </summary>
		[DataMember]
		[DisplayName("Use summary")]
		public bool UseSummary
		{
			get { return _useSummary; }
			set { _useSummary = value; }
		}

		/// <summary>
		/// Summary type.
		/// </summary>
		[DataMember]
		[DisplayName("Summary type")]
		public ESummaryType SummaryType
		{
			get { return _summaryType; }
			set { _summaryType = value; }
		}

		/// <summary>
		/// Determines if the series is mandatory when export data from UI or calculating document.
		/// </summary>
		[DataMember]
		[DisplayName("Is mandatory")]
		public bool IsMandatory
		{
			get { return _isMandatory; }
			set { _isMandatory = value; }
		}

		/// <summary>
		/// Determines if it's a cumulative series and total values must be calculated by chain.
		/// </summary>
		[DataMember]
		[DisplayName("Cumulative")]
		public bool Cumulative
		{
			get { return _cumulative; }
			set { _cumulative = value; }
		}

		/// <summary>
		/// Determines if history must be visualized for this series.
		/// </summary>
		[DataMember]
		[DisplayName("Show history")]
		public bool ShowHistory
		{
			get { return _showHistory; }
			set { _showHistory = value; }
		}

		/// <summary>
		/// True if historic delta must be displayed from original.
		/// </summary>
		[DataMember]
		[DisplayName("Delta from current")]
		public bool HistoryDeltaFromOriginal
		{
			// The grid label reads "Delta from current" although the member name says Original.
			// The stored name follows the member name.
			get { return _historyDeltaFromOriginal; }
			set { _historyDeltaFromOriginal = value; }
		}

		/// <summary>
		/// True if historic value percent must be displayed from original.
		/// </summary>
		[DataMember]
		[DisplayName("Current as base")]
		public bool HistoryPercentFromOriginal
		{
			// Shown in the grid as "Current as base", while stored as HistoryPercentFromOriginal.
			get { return _historyPercentFromOriginal; }
			set { _historyPercentFromOriginal = value; }
		}

		/// <summary>
		/// Time duration of the history records.
		/// </summary>
		[DataMember]
		[DisplayName("History duration")]
		public DateTimeDuration HistoryDuration
		{
			get { return _historyDuration; }
			set { _historyDuration = value; }
		}

		/// <summary>
		/// Determines if historic delta must be visualized. This is valid only in historic cell.
		/// </summary>
		[DataMember]
		[DisplayName("Display historic delta")]
		public bool DisplayHistoricDelta
		{
			get { return _displayHistoricDelta; }
			set { _displayHistoricDelta = value; }
		}

		/// <summary>
		/// Determines if historic data delta must be visualized as percentage. This is valid only in historic cell.
		/// </summary>
		[DataMember]
		[DisplayName("Display historic data as percentage")]
		public bool DisplayHistoricDataAsPercentage
		{
			get { return _displayHistoricDataAsPercentage; }
			set { _displayHistoricDataAsPercentage = value; }
		}

		/// <summary>
		/// Determines how to fill value if the source document has not prepared value for the series
		/// but series is an input to the report. Valid on input mode only.
		/// </summary>
		[DataMember]
		[DisplayName("Absent values fill type")]
		public EAbsentValuesFillType AbsentValuesFillType
		{
			get { return _absentValuesFillType; }
			set { _absentValuesFillType = value; }
		}
		
		/// <summary>
		/// Fixed value to fill when document do not have a value and <see cref="AbsentValuesFillType"/> is AbsentValuesFixedValue.
		/// </summary>
		[DataMember]
		[JsonConverter(typeof(JsonTextLocalizationConverter))]
		[DisplayName("Absent fixed value")]
		public string AbsentFixedValue
		{
			get { return _absentFixedValue; }
			set { _absentFixedValue = value; }
		}

		/// <summary>
		/// Determines if percent of total will be visualized for this series.
		/// </summary>
		[DataMember]
		[DisplayName("Display percent of total")]
		public bool DisplayPercentOfTotal
		{
			get { return _displayPercentOfTotal; }
			set { _displayPercentOfTotal = value; }
		}

		/// <summary>
		/// List of cell painting items.
		/// </summary>
		[DataMember]
		[DisplayName("Cell painting items")]
		public List<CellPaintingItem> CellPaintingItems
		{
			get { return _cellPaintingItems; }
			set { _cellPaintingItems = value; }
		}

		/// <summary>
		/// Spark settings.
		/// </summary>
		[DataMember]
		[DisplayName("Spark settings")]
		public SparkSettings SparkSettings
		{
			get { return _sparkSettings; }
			set { _sparkSettings = value; }
		}

		/// <summary>
		/// Bullet settings.
		/// </summary>
		[DataMember]
		[DisplayName("Bullet settings")]
		public BulletSettings BulletSettings
		{
			get { return _bulletSettings; }
			set { _bulletSettings = value; }
		}

		/// <summary>
		/// Cell type.
		/// </summary>
		[DataMember]
		[DisplayName("Cell type")]
		public ECellType CellType
		{
			get { return _cellType; }
			set { _cellType = value; }
		}

		/// <summary>
		/// Hidden from the property grid but serialized with the series.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public FilterItem FilterItem
		{
			get { return _filterItem; }
			set { _filterItem = value; }
		}

		/// <summary>
		/// Sub-aggregations (totals, keys ...) this series asks for besides the data definition's.
		/// </summary>
		[DataMember]
		[DisplayName("Sub-aggregation mode")]
		public ESubAggregationMode AggregationMode { get; set; }

		/// <summary>
		/// Shows each value as its percentile rank among the series' values.
		/// </summary>
		[DataMember]
		[DisplayName("Percentile rank")]
		public bool CalculatePercentileRank { get; set; }

		/// <summary>
		/// History is the previous period of the same length as the shown interval (instead of
		/// HistoryDuration).
		/// </summary>
		[DataMember]
		[DisplayName("Previous period")]
		public bool PreviousPeriod { get; set; }
		#endregion
	}
}
