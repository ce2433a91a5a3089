using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
	[DesignerCategory("code")]
	[GeneratedCode("System.Xml", "4.6.1590.0")]
	[DebuggerStepThrough]
	[Serializable]
	[XmlType(Namespace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
	[XmlInclude(typeof(ExtendedCategorizedChartAppearance))]
	[XmlInclude(typeof(RecordTimeChartAppearance))]
	[XmlInclude(typeof(ScatterChartAppearance))]
	[XmlInclude(typeof(RadialChartAppearance))]
	[XmlInclude(typeof(TrafficLightAppearance))]
	[XmlInclude(typeof(DoughnutAppearance))]
	[XmlInclude(typeof(PieAppearance))]
	[XmlInclude(typeof(CategorizedChartAppearance))]
	[XmlInclude(typeof(ProcessControlAppearance))]
	[XmlInclude(typeof(PieSemiCircleAppearance))]
	[XmlInclude(typeof(PolarChartAppearance))]
	[XmlInclude(typeof(PolarChartScatterAppearance))]
	[XmlInclude(typeof(PolarChartColumnAppearance))]
	[XmlInclude(typeof(PolarChartAreaAppearance))]
	[XmlInclude(typeof(PolarChartLineAppearance))]
	[XmlInclude(typeof(ParetoAppearance))]
	[XmlInclude(typeof(HorizontalRangeBarAppearance))]
	[XmlInclude(typeof(StickAppearance))]
	[XmlInclude(typeof(CandleStickAppearance))]
	[XmlInclude(typeof(SplineRangeAppearance))]
	[XmlInclude(typeof(RangeAppearance))]
	[XmlInclude(typeof(AreaRangeAppearance))]
	[XmlInclude(typeof(RangeBarAppearance))]
	[XmlInclude(typeof(BoxPlotAppearance))]
	[XmlInclude(typeof(FunnelAppearance))]
	[XmlInclude(typeof(PyramidAppearance))]
	[XmlInclude(typeof(WaterfallAppearance))]
	[XmlInclude(typeof(ChartWithRangeAppearance))]
	[XmlInclude(typeof(BubbleAppearance))]
	public class ChartAppearance : BaseComponentAppearance
	{
		private bool applyMaxCategoriesToTimeDDField;

		private bool applyMaxCategoriesToTimeDDFieldSpecified;

		private int barSizeField;

		private bool barSizeFieldSpecified;

		private double dataPointRadiusField;

		private bool dataPointRadiusFieldSpecified;

		private int labelConnectorDistanceField;

		private bool labelConnectorDistanceFieldSpecified;

		private string labelFormatNameField;

		private string labelStyleField;

		private int markerMinLengthField;

		private bool markerMinLengthFieldSpecified;

		private int maxCategoriesField;

		private bool maxCategoriesFieldSpecified;

		private bool showLabelsField;

		private bool showLabelsFieldSpecified;

		private bool showStockField;

		private bool showStockFieldSpecified;

		private bool showTotalAsPieField;

		private bool showTotalAsPieFieldSpecified;

		private double totalPieSizeField;

		private bool totalPieSizeFieldSpecified;

		private double totalPieXField;

		private bool totalPieXFieldSpecified;

		private double totalPieYField;

		private bool totalPieYFieldSpecified;

		private XAxis xAxisField;

		[XmlElement(Order = 0)]
		public bool ApplyMaxCategoriesToTimeDD
		{
			get
			{
				return applyMaxCategoriesToTimeDDField;
			}
			set
			{
				applyMaxCategoriesToTimeDDField = value;
				RaisePropertyChanged("ApplyMaxCategoriesToTimeDD");
			}
		}

		[XmlIgnore]
		public bool ApplyMaxCategoriesToTimeDDSpecified
		{
			get
			{
				return applyMaxCategoriesToTimeDDFieldSpecified;
			}
			set
			{
				applyMaxCategoriesToTimeDDFieldSpecified = value;
				RaisePropertyChanged("ApplyMaxCategoriesToTimeDDSpecified");
			}
		}

		[XmlElement(Order = 1)]
		public int BarSize
		{
			get
			{
				return barSizeField;
			}
			set
			{
				barSizeField = value;
				RaisePropertyChanged("BarSize");
			}
		}

		[XmlIgnore]
		public bool BarSizeSpecified
		{
			get
			{
				return barSizeFieldSpecified;
			}
			set
			{
				barSizeFieldSpecified = value;
				RaisePropertyChanged("BarSizeSpecified");
			}
		}

		[XmlElement(Order = 2)]
		public double DataPointRadius
		{
			get
			{
				return dataPointRadiusField;
			}
			set
			{
				dataPointRadiusField = value;
				RaisePropertyChanged("DataPointRadius");
			}
		}

		[XmlIgnore]
		public bool DataPointRadiusSpecified
		{
			get
			{
				return dataPointRadiusFieldSpecified;
			}
			set
			{
				dataPointRadiusFieldSpecified = value;
				RaisePropertyChanged("DataPointRadiusSpecified");
			}
		}

		[XmlElement(Order = 3)]
		public int LabelConnectorDistance
		{
			get
			{
				return labelConnectorDistanceField;
			}
			set
			{
				labelConnectorDistanceField = value;
				RaisePropertyChanged("LabelConnectorDistance");
			}
		}

		[XmlIgnore]
		public bool LabelConnectorDistanceSpecified
		{
			get
			{
				return labelConnectorDistanceFieldSpecified;
			}
			set
			{
				labelConnectorDistanceFieldSpecified = value;
				RaisePropertyChanged("LabelConnectorDistanceSpecified");
			}
		}

		[XmlElement(IsNullable = true, Order = 4)]
		public string LabelFormatName
		{
			get
			{
				return labelFormatNameField;
			}
			set
			{
				labelFormatNameField = value;
				RaisePropertyChanged("LabelFormatName");
			}
		}

		[XmlElement(IsNullable = true, Order = 5)]
		public string LabelStyle
		{
			get
			{
				return labelStyleField;
			}
			set
			{
				labelStyleField = value;
				RaisePropertyChanged("LabelStyle");
			}
		}

		[XmlElement(Order = 6)]
		public int MarkerMinLength
		{
			get
			{
				return markerMinLengthField;
			}
			set
			{
				markerMinLengthField = value;
				RaisePropertyChanged("MarkerMinLength");
			}
		}

		[XmlIgnore]
		public bool MarkerMinLengthSpecified
		{
			get
			{
				return markerMinLengthFieldSpecified;
			}
			set
			{
				markerMinLengthFieldSpecified = value;
				RaisePropertyChanged("MarkerMinLengthSpecified");
			}
		}

		[XmlElement(Order = 7)]
		public int MaxCategories
		{
			get
			{
				return maxCategoriesField;
			}
			set
			{
				maxCategoriesField = value;
				RaisePropertyChanged("MaxCategories");
			}
		}

		[XmlIgnore]
		public bool MaxCategoriesSpecified
		{
			get
			{
				return maxCategoriesFieldSpecified;
			}
			set
			{
				maxCategoriesFieldSpecified = value;
				RaisePropertyChanged("MaxCategoriesSpecified");
			}
		}

		[XmlElement(Order = 8)]
		public bool ShowLabels
		{
			get
			{
				return showLabelsField;
			}
			set
			{
				showLabelsField = value;
				RaisePropertyChanged("ShowLabels");
			}
		}

		[XmlIgnore]
		public bool ShowLabelsSpecified
		{
			get
			{
				return showLabelsFieldSpecified;
			}
			set
			{
				showLabelsFieldSpecified = value;
				RaisePropertyChanged("ShowLabelsSpecified");
			}
		}

		[XmlElement(Order = 9)]
		public bool ShowStock
		{
			get
			{
				return showStockField;
			}
			set
			{
				showStockField = value;
				RaisePropertyChanged("ShowStock");
			}
		}

		[XmlIgnore]
		public bool ShowStockSpecified
		{
			get
			{
				return showStockFieldSpecified;
			}
			set
			{
				showStockFieldSpecified = value;
				RaisePropertyChanged("ShowStockSpecified");
			}
		}

		[XmlElement(Order = 10)]
		public bool ShowTotalAsPie
		{
			get
			{
				return showTotalAsPieField;
			}
			set
			{
				showTotalAsPieField = value;
				RaisePropertyChanged("ShowTotalAsPie");
			}
		}

		[XmlIgnore]
		public bool ShowTotalAsPieSpecified
		{
			get
			{
				return showTotalAsPieFieldSpecified;
			}
			set
			{
				showTotalAsPieFieldSpecified = value;
				RaisePropertyChanged("ShowTotalAsPieSpecified");
			}
		}

		[XmlElement(Order = 11)]
		public double TotalPieSize
		{
			get
			{
				return totalPieSizeField;
			}
			set
			{
				totalPieSizeField = value;
				RaisePropertyChanged("TotalPieSize");
			}
		}

		[XmlIgnore]
		public bool TotalPieSizeSpecified
		{
			get
			{
				return totalPieSizeFieldSpecified;
			}
			set
			{
				totalPieSizeFieldSpecified = value;
				RaisePropertyChanged("TotalPieSizeSpecified");
			}
		}

		[XmlElement(Order = 12)]
		public double TotalPieX
		{
			get
			{
				return totalPieXField;
			}
			set
			{
				totalPieXField = value;
				RaisePropertyChanged("TotalPieX");
			}
		}

		[XmlIgnore]
		public bool TotalPieXSpecified
		{
			get
			{
				return totalPieXFieldSpecified;
			}
			set
			{
				totalPieXFieldSpecified = value;
				RaisePropertyChanged("TotalPieXSpecified");
			}
		}

		[XmlElement(Order = 13)]
		public double TotalPieY
		{
			get
			{
				return totalPieYField;
			}
			set
			{
				totalPieYField = value;
				RaisePropertyChanged("TotalPieY");
			}
		}

		[XmlIgnore]
		public bool TotalPieYSpecified
		{
			get
			{
				return totalPieYFieldSpecified;
			}
			set
			{
				totalPieYFieldSpecified = value;
				RaisePropertyChanged("TotalPieYSpecified");
			}
		}

		[XmlElement(IsNullable = true, Order = 14)]
		public XAxis XAxis
		{
			get
			{
				return xAxisField;
			}
			set
			{
				xAxisField = value;
				RaisePropertyChanged("XAxis");
			}
		}
	}
}
