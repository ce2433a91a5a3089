namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.App" +
        "earances")]
    public class SeriesLabelSettings : LabelSettings {
        
        private bool overrideChartLabelsField;
        
        private bool overrideChartLabelsFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool OverrideChartLabels {
            get {
                return this.overrideChartLabelsField;
            }
            set {
                this.overrideChartLabelsField = value;
                this.RaisePropertyChanged("OverrideChartLabels");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverrideChartLabelsSpecified {
            get {
                return this.overrideChartLabelsFieldSpecified;
            }
            set {
                this.overrideChartLabelsFieldSpecified = value;
                this.RaisePropertyChanged("OverrideChartLabelsSpecified");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Exte" +
        "ndedChart")]
    public class SeriesView : BaseSeriesView {
        
        private EChartType chartTypeField;
        
        private bool chartTypeFieldSpecified;
        
        private EGroupingType groupingTypeField;
        
        private bool groupingTypeFieldSpecified;
        
        private int yAxisNumberField;
        
        private bool yAxisNumberFieldSpecified;
        
        private int zIndexField;
        
        private bool zIndexFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EChartType ChartType {
            get {
                return this.chartTypeField;
            }
            set {
                this.chartTypeField = value;
                this.RaisePropertyChanged("ChartType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChartTypeSpecified {
            get {
                return this.chartTypeFieldSpecified;
            }
            set {
                this.chartTypeFieldSpecified = value;
                this.RaisePropertyChanged("ChartTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public EGroupingType GroupingType {
            get {
                return this.groupingTypeField;
            }
            set {
                this.groupingTypeField = value;
                this.RaisePropertyChanged("GroupingType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupingTypeSpecified {
            get {
                return this.groupingTypeFieldSpecified;
            }
            set {
                this.groupingTypeFieldSpecified = value;
                this.RaisePropertyChanged("GroupingTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int YAxisNumber {
            get {
                return this.yAxisNumberField;
            }
            set {
                this.yAxisNumberField = value;
                this.RaisePropertyChanged("YAxisNumber");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool YAxisNumberSpecified {
            get {
                return this.yAxisNumberFieldSpecified;
            }
            set {
                this.yAxisNumberFieldSpecified = value;
                this.RaisePropertyChanged("YAxisNumberSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int ZIndex {
            get {
                return this.zIndexField;
            }
            set {
                this.zIndexField = value;
                this.RaisePropertyChanged("ZIndex");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZIndexSpecified {
            get {
                return this.zIndexFieldSpecified;
            }
            set {
                this.zIndexFieldSpecified = value;
                this.RaisePropertyChanged("ZIndexSpecified");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Exte" +
        "ndedChart")]
    public class ChartView : BaseSeriesView {
        
        private EChartType chartTypeField;
        
        private bool chartTypeFieldSpecified;
        
        private EGroupingType groupingTypeField;
        
        private bool groupingTypeFieldSpecified;
        
        private bool isInvertedField;
        
        private bool isInvertedFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EChartType ChartType {
            get {
                return this.chartTypeField;
            }
            set {
                this.chartTypeField = value;
                this.RaisePropertyChanged("ChartType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChartTypeSpecified {
            get {
                return this.chartTypeFieldSpecified;
            }
            set {
                this.chartTypeFieldSpecified = value;
                this.RaisePropertyChanged("ChartTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public EGroupingType GroupingType {
            get {
                return this.groupingTypeField;
            }
            set {
                this.groupingTypeField = value;
                this.RaisePropertyChanged("GroupingType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupingTypeSpecified {
            get {
                return this.groupingTypeFieldSpecified;
            }
            set {
                this.groupingTypeFieldSpecified = value;
                this.RaisePropertyChanged("GroupingTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool IsInverted {
            get {
                return this.isInvertedField;
            }
            set {
                this.isInvertedField = value;
                this.RaisePropertyChanged("IsInverted");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsInvertedSpecified {
            get {
                return this.isInvertedFieldSpecified;
            }
            set {
                this.isInvertedFieldSpecified = value;
                this.RaisePropertyChanged("IsInvertedSpecified");
            }
        }
    }
}
