/*
 * Holds the settings shared by every kind of series: an identifier, appearance, data definition,
 * dimension filter, and flags for use, chart or grid display, export, level and cell grouping.
 * Each property is a plain read/write wrapper over a field with a default value. The attributes
 * control both serialization and how the properties appear in a property editor.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace IxbeDor.Insight.DataDefs.Components
{
	/// <summary>
	/// The XmlInclude and KnownType lists name the four subclasses so that XmlSerializer and
	/// DataContractSerializer can write and read a member typed as BaseSeries with its concrete
	/// type. A new subclass has to be added to both lists.
	/// </summary>
	[DataContract, JsonIncludeType, XmlInclude(typeof (ProcessAttributeSeries)), XmlInclude(typeof (RecordSeries)), XmlInclude(typeof (MetricSeries)), XmlInclude(typeof(TTSeries)), KnownType(typeof(ProcessAttributeSeries)), KnownType(typeof(RecordSeries)), KnownType(typeof (MetricSeries)), KnownType(typeof(TTSeries))]
	public abstract class BaseSeries
	{
		/// <summary>
		/// Each new instance gets a fresh identifier, while a deserialized instance takes its
		/// stored value through the SeriesId setter.
		/// </summary>
		private Guid _seriesId = Guid.NewGuid();
		private SeriesAppearance _appearance = new SeriesAppearance();
		private SeriesDataDefinition _dataDefinition = new SeriesDataDefinition();
		/// <summary>
		/// DataContractSerializer skips field initializers and constructors, so a member missing
		/// from the stored data stays false, zero or null instead of taking these defaults.
		/// </summary>
		private bool _inUse = true;

		private ECombineChart _combineChart = ECombineChart.First;

		private bool _chartSeriesOnly;
		private bool _gridSeriesOnly;
		private bool _noExcelExport;
		private bool _requestData = true;
		private int _level = 1;
		private bool _groupCells;

		protected BaseSeries()
		{
		}

		[DataMember, DisplayName("Request data")]
		public bool RequestData
		{
			get { return _requestData; }
			set { _requestData = value; }
		}


		[DataMember, DisplayName("Appearance")]
		public SeriesAppearance Appearance
		{
			get { return _appearance; }
			set { _appearance = value; }
		}


		[DataMember, DisplayName("Data")]
		public SeriesDataDefinition DataDefinition
		{
			get { return _dataDefinition; }
			set { _dataDefinition = value; }
		}


		/// <summary>
		/// Browsable(false) keeps the identifier out of the property editor, but it is still
		/// serialized.
		/// </summary>
		[DataMember, Browsable(false)]
		public Guid SeriesId
		{
			get { return _seriesId; }
			set { _seriesId = value; }
		}

		[DisplayName("In use"), DataMember]
		public bool InUse
		{
			get { return _inUse; }
			set { _inUse = value; }
		}

		[DisplayName("Chart type"), DataMember]
		public ECombineChart CombineChart
		{
			get { return _combineChart; }
			set { _combineChart = value; }
		}

		[DisplayName("Chart series only"), DataMember]
		public bool ChartSeriesOnly
		{
			get { return _chartSeriesOnly; }
			set { _chartSeriesOnly = value; }
		}

		[DataMember, DisplayName("Grid series only")]
		public bool GridSeriesOnly
		{
			get { return _gridSeriesOnly; }
			set { _gridSeriesOnly = value; }
		}

		[DataMember, DisplayName("No Excel export")]
		public bool NoExcelExport
		{
			get { return _noExcelExport; }
			set { _noExcelExport = value; }
		}

		[DataMember, DisplayName("Level"), Browsable(true)]
		public int Level
		{
			get { return _level; }
			set { _level = value; }
		}

		[DisplayName("Group cells"), DataMember]
		public bool GroupCells
		{
			get { return _groupCells; }
			set { _groupCells = value; }
		}

		/// <summary>
		/// Dimension values the series is limited to.
		/// </summary>
		[DataMember]
		public DataService.DimensionFilter DimensionFilter { get; set; } = new DataService.DimensionFilter();
	}
}
