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
	public class ExtendedCategorizedChartAppearance : ChartAppearance
	{
		private ChartView chartViewField;

		private YAxis[] yAxisesField;

		[XmlElement(IsNullable = true, Order = 0)]
		public ChartView ChartView
		{
			get
			{
				return chartViewField;
			}
			set
			{
				chartViewField = value;
				RaisePropertyChanged("ChartView");
			}
		}

		[XmlArray(IsNullable = true, Order = 1)]
		[XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances.Chart")]
		public YAxis[] YAxises
		{
			get
			{
				return yAxisesField;
			}
			set
			{
				yAxisesField = value;
				RaisePropertyChanged("YAxises");
			}
		}
	}
}
