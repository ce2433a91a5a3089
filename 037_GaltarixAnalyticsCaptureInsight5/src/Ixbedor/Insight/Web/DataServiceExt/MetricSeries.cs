using System;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1590.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class MetricSeries : BaseSeries
    {
        private string[] affectedDriverGroupsField;
        private string drillDownIdField;
        private bool hideTotalInRowField;
        private bool hideTotalInRowFieldSpecified;
        private DocumentReferenceBase metricField;
        private bool showTotalColumnField;
        private bool showTotalColumnFieldSpecified;

        [System.Xml.Serialization.XmlArray(IsNullable = true, Order = 0)]
        [System.Xml.Serialization.XmlArrayItem(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] AffectedDriverGroups
        {
            get { return affectedDriverGroupsField; }
            set
            {
                affectedDriverGroupsField = value;
                RaisePropertyChanged("AffectedDriverGroups");
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true, Order = 1)]
        public string DrillDownId
        {
            get { return drillDownIdField; }
            set
            {
                drillDownIdField = value;
                RaisePropertyChanged("DrillDownId");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 2)]
        public bool HideTotalInRow
        {
            get { return hideTotalInRowField; }
            set
            {
                hideTotalInRowField = value;
                RaisePropertyChanged("HideTotalInRow");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool HideTotalInRowSpecified
        {
            get { return hideTotalInRowFieldSpecified; }
            set
            {
                hideTotalInRowFieldSpecified = value;
                RaisePropertyChanged("HideTotalInRowSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true, Order = 3)]
        public DocumentReferenceBase Metric
        {
            get { return metricField; }
            set
            {
                metricField = value;
                RaisePropertyChanged("Metric");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 4)]
        public bool ShowTotalColumn
        {
            get { return showTotalColumnField; }
            set
            {
                showTotalColumnField = value;
                RaisePropertyChanged("ShowTotalColumn");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ShowTotalColumnSpecified
        {
            get { return showTotalColumnFieldSpecified; }
            set
            {
                showTotalColumnFieldSpecified = value;
                RaisePropertyChanged("ShowTotalColumnSpecified");
            }
        }

        public MetricSeries()
        {
        }
    }
}
