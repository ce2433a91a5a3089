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
	public class CategorizedChartAppearance : ChartAppearance
	{
		private bool axisForeachSeriesField;

		private bool axisForeachSeriesFieldSpecified;

		private BaseSeriesView seriesViewField;

		private YAxis yAxisField;

		[XmlElement(Order = 0)]
		public bool AxisForeachSeries
		{
			get
			{
				return axisForeachSeriesField;
			}
			set
			{
				axisForeachSeriesField = value;
				RaisePropertyChanged("AxisForeachSeries");
			}
		}

		[XmlIgnore]
		public bool AxisForeachSeriesSpecified
		{
			get
			{
				return axisForeachSeriesFieldSpecified;
			}
			set
			{
				axisForeachSeriesFieldSpecified = value;
				RaisePropertyChanged("AxisForeachSeriesSpecified");
			}
		}

		[XmlElement(IsNullable = true, Order = 1)]
		public BaseSeriesView SeriesView
		{
			get
			{
				return seriesViewField;
			}
			set
			{
				seriesViewField = value;
				RaisePropertyChanged("SeriesView");
			}
		}

		[XmlElement(IsNullable = true, Order = 2)]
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
