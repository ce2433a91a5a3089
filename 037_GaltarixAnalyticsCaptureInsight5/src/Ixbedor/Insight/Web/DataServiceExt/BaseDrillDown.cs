using System.Xml.Serialization;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DrillDownWithFilter))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessFilterDefinitionDrilldown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SwimlaneGroupDrillDown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DimensionDrillDown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GeoDrillDown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricNameDrillDown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SeriesDrillDown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeDrillDown))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordsDrillDown))]
    public class BaseDrillDown : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string chartDimensionIdField;
        
        private bool expandByDefaultField;

        private bool expandByDefaultFieldSpecified;

        private bool inUseField;

        private bool inUseFieldSpecified;

        private SortParameter sortParameterField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string ChartDimensionId {
            get {
                return this.chartDimensionIdField;
            }
            set {
                this.chartDimensionIdField = value;
                this.RaisePropertyChanged("ChartDimensionId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool ExpandByDefault {
            get {
                return this.expandByDefaultField;
            }
            set {
                this.expandByDefaultField = value;
                this.RaisePropertyChanged("ExpandByDefault");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpandByDefaultSpecified {
            get {
                return this.expandByDefaultFieldSpecified;
            }
            set {
                this.expandByDefaultFieldSpecified = value;
                this.RaisePropertyChanged("ExpandByDefaultSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool InUse {
            get {
                return this.inUseField;
            }
            set {
                this.inUseField = value;
                this.RaisePropertyChanged("InUse");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InUseSpecified {
            get {
                return this.inUseFieldSpecified;
            }
            set {
                this.inUseFieldSpecified = value;
                this.RaisePropertyChanged("InUseSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public SortParameter SortParameter {
            get {
                return this.sortParameterField;
            }
            set {
                this.sortParameterField = value;
                this.RaisePropertyChanged("SortParameter");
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
