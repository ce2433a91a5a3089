using System.Xml.Serialization;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class DrillDownFilter : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string drillDownIdField;
        
        private EDrillDownFillType drillDownTypeField;

        private bool drillDownTypeFieldSpecified;

        private string filterBySeriesIdField;

        private int valuesCountField;

        private bool valuesCountFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DrillDownId {
            get {
                return this.drillDownIdField;
            }
            set {
                this.drillDownIdField = value;
                this.RaisePropertyChanged("DrillDownId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public EDrillDownFillType DrillDownType {
            get {
                return this.drillDownTypeField;
            }
            set {
                this.drillDownTypeField = value;
                this.RaisePropertyChanged("DrillDownType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DrillDownTypeSpecified {
            get {
                return this.drillDownTypeFieldSpecified;
            }
            set {
                this.drillDownTypeFieldSpecified = value;
                this.RaisePropertyChanged("DrillDownTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string FilterBySeriesId {
            get {
                return this.filterBySeriesIdField;
            }
            set {
                this.filterBySeriesIdField = value;
                this.RaisePropertyChanged("FilterBySeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int ValuesCount {
            get {
                return this.valuesCountField;
            }
            set {
                this.valuesCountField = value;
                this.RaisePropertyChanged("ValuesCount");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValuesCountSpecified {
            get {
                return this.valuesCountFieldSpecified;
            }
            set {
                this.valuesCountFieldSpecified = value;
                this.RaisePropertyChanged("ValuesCountSpecified");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
