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
	public class DoughnutAppearance : RadialChartAppearance
	{
	}
}
