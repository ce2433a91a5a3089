namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public class ProcessControlAppearance : CategorizedChartAppearance {
        
        private int numberOfDatapointsAboveMeanField;
        
        private bool numberOfDatapointsAboveMeanFieldSpecified;
        
        private int numberOfStandartDeviationsField;
        
        private bool numberOfStandartDeviationsFieldSpecified;
        
        private string baseLineNameField;
        
        private string meanLineStyleNameField;
        
        private string standardDeviationStyleNameField;
        
        private string statisticsValueStyleNameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int NumberOfDatapointsAboveMean {
            get {
                return this.numberOfDatapointsAboveMeanField;
            }
            set {
                this.numberOfDatapointsAboveMeanField = value;
                this.RaisePropertyChanged("NumberOfDatapointsAboveMean");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfDatapointsAboveMeanSpecified {
            get {
                return this.numberOfDatapointsAboveMeanFieldSpecified;
            }
            set {
                this.numberOfDatapointsAboveMeanFieldSpecified = value;
                this.RaisePropertyChanged("NumberOfDatapointsAboveMeanSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int NumberOfStandartDeviations {
            get {
                return this.numberOfStandartDeviationsField;
            }
            set {
                this.numberOfStandartDeviationsField = value;
                this.RaisePropertyChanged("NumberOfStandartDeviations");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfStandartDeviationsSpecified {
            get {
                return this.numberOfStandartDeviationsFieldSpecified;
            }
            set {
                this.numberOfStandartDeviationsFieldSpecified = value;
                this.RaisePropertyChanged("NumberOfStandartDeviationsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string baseLineName {
            get {
                return this.baseLineNameField;
            }
            set {
                this.baseLineNameField = value;
                this.RaisePropertyChanged("baseLineName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string meanLineStyleName {
            get {
                return this.meanLineStyleNameField;
            }
            set {
                this.meanLineStyleNameField = value;
                this.RaisePropertyChanged("meanLineStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string standardDeviationStyleName {
            get {
                return this.standardDeviationStyleNameField;
            }
            set {
                this.standardDeviationStyleNameField = value;
                this.RaisePropertyChanged("standardDeviationStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string statisticsValueStyleName {
            get {
                return this.statisticsValueStyleNameField;
            }
            set {
                this.statisticsValueStyleNameField = value;
                this.RaisePropertyChanged("statisticsValueStyleName");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public class PieSemiCircleAppearance : CategorizedChartAppearance {
        
        private int innerSizeField;
        
        private bool innerSizeFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int InnerSize {
            get {
                return this.innerSizeField;
            }
            set {
                this.innerSizeField = value;
                this.RaisePropertyChanged("InnerSize");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InnerSizeSpecified {
            get {
                return this.innerSizeFieldSpecified;
            }
            set {
                this.innerSizeFieldSpecified = value;
                this.RaisePropertyChanged("InnerSizeSpecified");
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartScatterAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartColumnAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartAreaAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartLineAppearance))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public class PolarChartAppearance : CategorizedChartAppearance {
        
        private bool isPolarField;
        
        private bool isPolarFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool IsPolar {
            get {
                return this.isPolarField;
            }
            set {
                this.isPolarField = value;
                this.RaisePropertyChanged("IsPolar");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPolarSpecified {
            get {
                return this.isPolarFieldSpecified;
            }
            set {
                this.isPolarFieldSpecified = value;
                this.RaisePropertyChanged("IsPolarSpecified");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public class ParetoAppearance : CategorizedChartAppearance {
        
        private string totalColorField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string TotalColor {
            get {
                return this.totalColorField;
            }
            set {
                this.totalColorField = value;
                this.RaisePropertyChanged("TotalColor");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public class ChartWithRangeAppearance : CategorizedChartAppearance {
        
        private EChartWithRangeView chartViewField;
        
        private bool chartViewFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EChartWithRangeView ChartView {
            get {
                return this.chartViewField;
            }
            set {
                this.chartViewField = value;
                this.RaisePropertyChanged("ChartView");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChartViewSpecified {
            get {
                return this.chartViewFieldSpecified;
            }
            set {
                this.chartViewFieldSpecified = value;
                this.RaisePropertyChanged("ChartViewSpecified");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public class BubbleAppearance : ChartAppearance {
        
        private double maxBubbleSizeFactorField;
        
        private bool maxBubbleSizeFactorFieldSpecified;
        
        private double minBubbleRadiusField;
        
        private bool minBubbleRadiusFieldSpecified;
        
        private bool proportionalBubbleSizeField;
        
        private bool proportionalBubbleSizeFieldSpecified;
        
        private YAxis yAxisField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public double MaxBubbleSizeFactor {
            get {
                return this.maxBubbleSizeFactorField;
            }
            set {
                this.maxBubbleSizeFactorField = value;
                this.RaisePropertyChanged("MaxBubbleSizeFactor");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxBubbleSizeFactorSpecified {
            get {
                return this.maxBubbleSizeFactorFieldSpecified;
            }
            set {
                this.maxBubbleSizeFactorFieldSpecified = value;
                this.RaisePropertyChanged("MaxBubbleSizeFactorSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public double MinBubbleRadius {
            get {
                return this.minBubbleRadiusField;
            }
            set {
                this.minBubbleRadiusField = value;
                this.RaisePropertyChanged("MinBubbleRadius");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinBubbleRadiusSpecified {
            get {
                return this.minBubbleRadiusFieldSpecified;
            }
            set {
                this.minBubbleRadiusFieldSpecified = value;
                this.RaisePropertyChanged("MinBubbleRadiusSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool ProportionalBubbleSize {
            get {
                return this.proportionalBubbleSizeField;
            }
            set {
                this.proportionalBubbleSizeField = value;
                this.RaisePropertyChanged("ProportionalBubbleSize");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProportionalBubbleSizeSpecified {
            get {
                return this.proportionalBubbleSizeFieldSpecified;
            }
            set {
                this.proportionalBubbleSizeFieldSpecified = value;
                this.RaisePropertyChanged("ProportionalBubbleSizeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public YAxis YAxis {
            get {
                return this.yAxisField;
            }
            set {
                this.yAxisField = value;
                this.RaisePropertyChanged("YAxis");
            }
        }
    }
}
