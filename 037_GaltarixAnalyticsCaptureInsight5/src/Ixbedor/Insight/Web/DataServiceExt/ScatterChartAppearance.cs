using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
	[GeneratedCode("System.Xml", "4.6.1590.0")]
	[System.Diagnostics.DebuggerStepThrough]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
	public class ScatterChartAppearance : ChartAppearance
	{
		private string altDotStyleNameField;

		private string cellCountsStyleNameField;

		private string clusterStyleNameField;

		private string dotStyleNameField;

		private string meanLineStyleNameField;

		private string medianLineStyleNameField;

		private string notRejectStyleNameField;

		private string percentileLineStyleNameField;

		private double percentileValueField;

		private bool percentileValueFieldSpecified;

		private string rejectStyleNameField;

		private string selectedClusterStyleNameField;

		private bool showClusterAnalysisField;

		private bool showClusterAnalysisFieldSpecified;

		private bool showColoredCellsField;

		private bool showColoredCellsFieldSpecified;

		private bool showCountsField;

		private bool showCountsFieldSpecified;

		private bool showFStatisticField;

		private bool showFStatisticFieldSpecified;

		private ScatterChartAppearanceStatisticsDisplayType showMeanLineField;

		private bool showMeanLineFieldSpecified;

		private ScatterChartAppearanceStatisticsDisplayType showMedianLineField;

		private bool showMedianLineFieldSpecified;

		private ScatterChartAppearanceStatisticsDisplayType showPercentileField;

		private bool showPercentileFieldSpecified;

		private ScatterChartAppearanceStatisticsDisplayType showStandardDeviationsField;

		private bool showStandardDeviationsFieldSpecified;

		private double significanceLevelField;

		private bool significanceLevelFieldSpecified;

		private string standardDeviationStyleNameField;

		private YAxis yAxisField;

		[XmlElement(IsNullable = true, Order = 0)]
		public string AltDotStyleName
		{
			get
			{
				return altDotStyleNameField;
			}
			set
			{
				altDotStyleNameField = value;
				RaisePropertyChanged("AltDotStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 1)]
		public string CellCountsStyleName
		{
			get
			{
				return cellCountsStyleNameField;
			}
			set
			{
				cellCountsStyleNameField = value;
				RaisePropertyChanged("CellCountsStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 2)]
		public string ClusterStyleName
		{
			get
			{
				return clusterStyleNameField;
			}
			set
			{
				clusterStyleNameField = value;
				RaisePropertyChanged("ClusterStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 3)]
		public string DotStyleName
		{
			get
			{
				return dotStyleNameField;
			}
			set
			{
				dotStyleNameField = value;
				RaisePropertyChanged("DotStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 4)]
		public string MeanLineStyleName
		{
			get
			{
				return meanLineStyleNameField;
			}
			set
			{
				meanLineStyleNameField = value;
				RaisePropertyChanged("MeanLineStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 5)]
		public string MedianLineStyleName
		{
			get
			{
				return medianLineStyleNameField;
			}
			set
			{
				medianLineStyleNameField = value;
				RaisePropertyChanged("MedianLineStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 6)]
		public string NotRejectStyleName
		{
			get
			{
				return notRejectStyleNameField;
			}
			set
			{
				notRejectStyleNameField = value;
				RaisePropertyChanged("NotRejectStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 7)]
		public string PercentileLineStyleName
		{
			get
			{
				return percentileLineStyleNameField;
			}
			set
			{
				percentileLineStyleNameField = value;
				RaisePropertyChanged("PercentileLineStyleName");
			}
		}

		[XmlElement(Order = 8)]
		public double PercentileValue
		{
			get
			{
				return percentileValueField;
			}
			set
			{
				percentileValueField = value;
				RaisePropertyChanged("PercentileValue");
			}
		}

		[XmlIgnore]
		public bool PercentileValueSpecified
		{
			get
			{
				return percentileValueFieldSpecified;
			}
			set
			{
				percentileValueFieldSpecified = value;
				RaisePropertyChanged("PercentileValueSpecified");
			}
		}

		[XmlElement(IsNullable = true, Order = 9)]
		public string RejectStyleName
		{
			get
			{
				return rejectStyleNameField;
			}
			set
			{
				rejectStyleNameField = value;
				RaisePropertyChanged("RejectStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 10)]
		public string SelectedClusterStyleName
		{
			get
			{
				return selectedClusterStyleNameField;
			}
			set
			{
				selectedClusterStyleNameField = value;
				RaisePropertyChanged("SelectedClusterStyleName");
			}
		}

		[XmlElement(Order = 11)]
		public bool ShowClusterAnalysis
		{
			get
			{
				return showClusterAnalysisField;
			}
			set
			{
				showClusterAnalysisField = value;
				RaisePropertyChanged("ShowClusterAnalysis");
			}
		}

		[XmlIgnore]
		public bool ShowClusterAnalysisSpecified
		{
			get
			{
				return showClusterAnalysisFieldSpecified;
			}
			set
			{
				showClusterAnalysisFieldSpecified = value;
				RaisePropertyChanged("ShowClusterAnalysisSpecified");
			}
		}

		[XmlElement(Order = 12)]
		public bool ShowColoredCells
		{
			get
			{
				return showColoredCellsField;
			}
			set
			{
				showColoredCellsField = value;
				RaisePropertyChanged("ShowColoredCells");
			}
		}

		[XmlIgnore]
		public bool ShowColoredCellsSpecified
		{
			get
			{
				return showColoredCellsFieldSpecified;
			}
			set
			{
				showColoredCellsFieldSpecified = value;
				RaisePropertyChanged("ShowColoredCellsSpecified");
			}
		}

		[XmlElement(Order = 13)]
		public bool ShowCounts
		{
			get
			{
				return showCountsField;
			}
			set
			{
				showCountsField = value;
				RaisePropertyChanged("ShowCounts");
			}
		}

		[XmlIgnore]
		public bool ShowCountsSpecified
		{
			get
			{
				return showCountsFieldSpecified;
			}
			set
			{
				showCountsFieldSpecified = value;
				RaisePropertyChanged("ShowCountsSpecified");
			}
		}

		[XmlElement(Order = 14)]
		public bool ShowFStatistic
		{
			get
			{
				return showFStatisticField;
			}
			set
			{
				showFStatisticField = value;
				RaisePropertyChanged("ShowFStatistic");
			}
		}

		[XmlIgnore]
		public bool ShowFStatisticSpecified
		{
			get
			{
				return showFStatisticFieldSpecified;
			}
			set
			{
				showFStatisticFieldSpecified = value;
				RaisePropertyChanged("ShowFStatisticSpecified");
			}
		}

		[XmlElement(Order = 15)]
		public ScatterChartAppearanceStatisticsDisplayType ShowMeanLine
		{
			get
			{
				return showMeanLineField;
			}
			set
			{
				showMeanLineField = value;
				RaisePropertyChanged("ShowMeanLine");
			}
		}

		[XmlIgnore]
		public bool ShowMeanLineSpecified
		{
			get
			{
				return showMeanLineFieldSpecified;
			}
			set
			{
				showMeanLineFieldSpecified = value;
				RaisePropertyChanged("ShowMeanLineSpecified");
			}
		}

		[XmlElement(Order = 16)]
		public ScatterChartAppearanceStatisticsDisplayType ShowMedianLine
		{
			get
			{
				return showMedianLineField;
			}
			set
			{
				showMedianLineField = value;
				RaisePropertyChanged("ShowMedianLine");
			}
		}

		[XmlIgnore]
		public bool ShowMedianLineSpecified
		{
			get
			{
				return showMedianLineFieldSpecified;
			}
			set
			{
				showMedianLineFieldSpecified = value;
				RaisePropertyChanged("ShowMedianLineSpecified");
			}
		}

		[XmlElement(Order = 17)]
		public ScatterChartAppearanceStatisticsDisplayType ShowPercentile
		{
			get
			{
				return showPercentileField;
			}
			set
			{
				showPercentileField = value;
				RaisePropertyChanged("ShowPercentile");
			}
		}

		[XmlIgnore]
		public bool ShowPercentileSpecified
		{
			get
			{
				return showPercentileFieldSpecified;
			}
			set
			{
				showPercentileFieldSpecified = value;
				RaisePropertyChanged("ShowPercentileSpecified");
			}
		}

		[XmlElement(Order = 18)]
		public ScatterChartAppearanceStatisticsDisplayType ShowStandardDeviations
		{
			get
			{
				return showStandardDeviationsField;
			}
			set
			{
				showStandardDeviationsField = value;
				RaisePropertyChanged("ShowStandardDeviations");
			}
		}

		[XmlIgnore]
		public bool ShowStandardDeviationsSpecified
		{
			get
			{
				return showStandardDeviationsFieldSpecified;
			}
			set
			{
				showStandardDeviationsFieldSpecified = value;
				RaisePropertyChanged("ShowStandardDeviationsSpecified");
			}
		}

		[XmlElement(Order = 19)]
		public double SignificanceLevel
		{
			get
			{
				return significanceLevelField;
			}
			set
			{
				significanceLevelField = value;
				RaisePropertyChanged("SignificanceLevel");
			}
		}

		[XmlIgnore]
		public bool SignificanceLevelSpecified
		{
			get
			{
				return significanceLevelFieldSpecified;
			}
			set
			{
				significanceLevelFieldSpecified = value;
				RaisePropertyChanged("SignificanceLevelSpecified");
			}
		}

		[XmlElement(IsNullable = true, Order = 20)]
		public string StandardDeviationStyleName
		{
			get
			{
				return standardDeviationStyleNameField;
			}
			set
			{
				standardDeviationStyleNameField = value;
				RaisePropertyChanged("StandardDeviationStyleName");
			}
		}

		[XmlElement(IsNullable = true, Order = 21)]
		public YAxis YAxis
		{
			get
			{
				return yAxisField;
			}
			set
			{
				yAxisField = value;
				RaisePropertyChanged("YAxis");
			}
		}
	}
}
