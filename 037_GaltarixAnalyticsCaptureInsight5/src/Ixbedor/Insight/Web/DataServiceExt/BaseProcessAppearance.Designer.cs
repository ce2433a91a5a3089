namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process" +
        "")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessAgingChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessStepChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SwimlaneChartAppearance))]
    public class BaseProcessAppearance : BaseComponentAppearance {
        
        private BottleneckOption[] bottleneckOptionsField;
        
        private GridAppearance gridAppearanceField;
        
        private EGridPosition gridPositionField;
        
        private bool gridPositionFieldSpecified;
        
        private bool multipleSelectionField;
        
        private bool multipleSelectionFieldSpecified;
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public BottleneckOption[] BottleneckOptions {
            get {
                return this.bottleneckOptionsField;
            }
            set {
                this.bottleneckOptionsField = value;
                this.RaisePropertyChanged("BottleneckOptions");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public GridAppearance GridAppearance {
            get {
                return this.gridAppearanceField;
            }
            set {
                this.gridAppearanceField = value;
                this.RaisePropertyChanged("GridAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EGridPosition GridPosition {
            get {
                return this.gridPositionField;
            }
            set {
                this.gridPositionField = value;
                this.RaisePropertyChanged("GridPosition");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GridPositionSpecified {
            get {
                return this.gridPositionFieldSpecified;
            }
            set {
                this.gridPositionFieldSpecified = value;
                this.RaisePropertyChanged("GridPositionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool MultipleSelection {
            get {
                return this.multipleSelectionField;
            }
            set {
                this.multipleSelectionField = value;
                this.RaisePropertyChanged("MultipleSelection");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultipleSelectionSpecified {
            get {
                return this.multipleSelectionFieldSpecified;
            }
            set {
                this.multipleSelectionFieldSpecified = value;
                this.RaisePropertyChanged("MultipleSelectionSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process" +
        "")]
    public class ProcessAgingChartAppearance : BaseProcessAppearance {
        
        private ExtendedCategorizedChartAppearance chartAppearanceField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public ExtendedCategorizedChartAppearance ChartAppearance {
            get {
                return this.chartAppearanceField;
            }
            set {
                this.chartAppearanceField = value;
                this.RaisePropertyChanged("ChartAppearance");
            }
        }
    }
}
