using System;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1590.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class ProcessAttributeSeries : BaseSeries
    {
        private string attributePathField;

        [System.Xml.Serialization.XmlElement(IsNullable = true, Order = 0)]
        public string AttributePath
        {
            get { return attributePathField; }
            set
            {
                attributePathField = value;
                RaisePropertyChanged("AttributePath");
            }
        }

        public ProcessAttributeSeries()
        {
        }
    }
}
