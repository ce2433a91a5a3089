using System;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1590.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class RecordSeries : BaseSeries
    {
        private bool allowEditField;
        private bool allowEditFieldSpecified;
        private EFilterType defaultFilterTypeField;
        private bool defaultFilterTypeFieldSpecified;
        private string fieldPathField;
        private bool inGroupField;
        private bool inGroupFieldSpecified;
        private DocumentReferenceOfRecordDocumentwqKHTvmF recordField;
        private RecordRollUpMethod rollUpMethodField;
        private int rowsCountField;
        private bool rowsCountFieldSpecified;

        [System.Xml.Serialization.XmlElement(Order = 0)]
        public bool AllowEdit
        {
            get { return allowEditField; }
            set
            {
                allowEditField = value;
                RaisePropertyChanged("AllowEdit");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool AllowEditSpecified
        {
            get { return allowEditFieldSpecified; }
            set
            {
                allowEditFieldSpecified = value;
                RaisePropertyChanged("AllowEditSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 1)]
        public EFilterType DefaultFilterType
        {
            get { return defaultFilterTypeField; }
            set
            {
                defaultFilterTypeField = value;
                RaisePropertyChanged("DefaultFilterType");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool DefaultFilterTypeSpecified
        {
            get { return defaultFilterTypeFieldSpecified; }
            set
            {
                defaultFilterTypeFieldSpecified = value;
                RaisePropertyChanged("DefaultFilterTypeSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true, Order = 2)]
        public string FieldPath
        {
            get { return fieldPathField; }
            set
            {
                fieldPathField = value;
                RaisePropertyChanged("FieldPath");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 3)]
        public bool InGroup
        {
            get { return inGroupField; }
            set
            {
                inGroupField = value;
                RaisePropertyChanged("InGroup");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool InGroupSpecified
        {
            get { return inGroupFieldSpecified; }
            set
            {
                inGroupFieldSpecified = value;
                RaisePropertyChanged("InGroupSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true, Order = 4)]
        public DocumentReferenceOfRecordDocumentwqKHTvmF Record
        {
            get { return recordField; }
            set
            {
                recordField = value;
                RaisePropertyChanged("Record");
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true, Order = 5)]
        public RecordRollUpMethod RollUpMethod
        {
            get { return rollUpMethodField; }
            set
            {
                rollUpMethodField = value;
                RaisePropertyChanged("RollUpMethod");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 6)]
        public int RowsCount
        {
            get { return rowsCountField; }
            set
            {
                rowsCountField = value;
                RaisePropertyChanged("RowsCount");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool RowsCountSpecified
        {
            get { return rowsCountFieldSpecified; }
            set
            {
                rowsCountFieldSpecified = value;
                RaisePropertyChanged("RowsCountSpecified");
            }
        }

        public RecordSeries()
        {
        }
    }
}
