namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances.Chart")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(YAxis))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(YPolarAxis))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScatterYAxis))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParetoYAxis))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XAxis))]
    public class AxisBase : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool autoEllipsisField;
        
        private bool autoEllipsisFieldSpecified;
        
        private bool autoRangeField;
        
        private bool autoRangeFieldSpecified;
        
        private string axisLabelStyleNameField;
        
        private string axisStyleNameField;
        
        private string gridLineStyleNameField;
        
        private double labelRotationAngleField;
        
        private bool labelRotationAngleFieldSpecified;
        
        private int maxNumberOfCharactersField;
        
        private bool maxNumberOfCharactersFieldSpecified;
        
        private double maxValueField;
        
        private bool maxValueFieldSpecified;
        
        private double minValueField;
        
        private bool minValueFieldSpecified;
        
        private int minorTickMultiplierField;
        
        private bool minorTickMultiplierFieldSpecified;
        
        private int pixelTickIntervalField;
        
        private bool pixelTickIntervalFieldSpecified;
        
        private bool showAxisField;
        
        private bool showAxisFieldSpecified;
        
        private bool showGridLinesField;
        
        private bool showGridLinesFieldSpecified;
        
        private bool showLabelsField;
        
        private bool showLabelsFieldSpecified;
        
        private bool showMajorTicksField;
        
        private bool showMajorTicksFieldSpecified;
        
        private bool showMinorTicksField;
        
        private bool showMinorTicksFieldSpecified;
        
        private bool showOnlyIntegerLabelsField;
        
        private bool showOnlyIntegerLabelsFieldSpecified;
        
        private bool showStripLinesField;
        
        private bool showStripLinesFieldSpecified;
        
        private bool showZeroLineField;
        
        private bool showZeroLineFieldSpecified;
        
        private bool startFromZeroField;
        
        private bool startFromZeroFieldSpecified;
        
        private double stepField;
        
        private bool stepFieldSpecified;
        
        private string titleField;
        
        private string titleStyleNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool AutoEllipsis {
            get {
                return this.autoEllipsisField;
            }
            set {
                this.autoEllipsisField = value;
                this.RaisePropertyChanged("AutoEllipsis");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoEllipsisSpecified {
            get {
                return this.autoEllipsisFieldSpecified;
            }
            set {
                this.autoEllipsisFieldSpecified = value;
                this.RaisePropertyChanged("AutoEllipsisSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool AutoRange {
            get {
                return this.autoRangeField;
            }
            set {
                this.autoRangeField = value;
                this.RaisePropertyChanged("AutoRange");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoRangeSpecified {
            get {
                return this.autoRangeFieldSpecified;
            }
            set {
                this.autoRangeFieldSpecified = value;
                this.RaisePropertyChanged("AutoRangeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string AxisLabelStyleName {
            get {
                return this.axisLabelStyleNameField;
            }
            set {
                this.axisLabelStyleNameField = value;
                this.RaisePropertyChanged("AxisLabelStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string AxisStyleName {
            get {
                return this.axisStyleNameField;
            }
            set {
                this.axisStyleNameField = value;
                this.RaisePropertyChanged("AxisStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string GridLineStyleName {
            get {
                return this.gridLineStyleNameField;
            }
            set {
                this.gridLineStyleNameField = value;
                this.RaisePropertyChanged("GridLineStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public double LabelRotationAngle {
            get {
                return this.labelRotationAngleField;
            }
            set {
                this.labelRotationAngleField = value;
                this.RaisePropertyChanged("LabelRotationAngle");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LabelRotationAngleSpecified {
            get {
                return this.labelRotationAngleFieldSpecified;
            }
            set {
                this.labelRotationAngleFieldSpecified = value;
                this.RaisePropertyChanged("LabelRotationAngleSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int MaxNumberOfCharacters {
            get {
                return this.maxNumberOfCharactersField;
            }
            set {
                this.maxNumberOfCharactersField = value;
                this.RaisePropertyChanged("MaxNumberOfCharacters");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxNumberOfCharactersSpecified {
            get {
                return this.maxNumberOfCharactersFieldSpecified;
            }
            set {
                this.maxNumberOfCharactersFieldSpecified = value;
                this.RaisePropertyChanged("MaxNumberOfCharactersSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public double MaxValue {
            get {
                return this.maxValueField;
            }
            set {
                this.maxValueField = value;
                this.RaisePropertyChanged("MaxValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxValueSpecified {
            get {
                return this.maxValueFieldSpecified;
            }
            set {
                this.maxValueFieldSpecified = value;
                this.RaisePropertyChanged("MaxValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public double MinValue {
            get {
                return this.minValueField;
            }
            set {
                this.minValueField = value;
                this.RaisePropertyChanged("MinValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinValueSpecified {
            get {
                return this.minValueFieldSpecified;
            }
            set {
                this.minValueFieldSpecified = value;
                this.RaisePropertyChanged("MinValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public int MinorTickMultiplier {
            get {
                return this.minorTickMultiplierField;
            }
            set {
                this.minorTickMultiplierField = value;
                this.RaisePropertyChanged("MinorTickMultiplier");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinorTickMultiplierSpecified {
            get {
                return this.minorTickMultiplierFieldSpecified;
            }
            set {
                this.minorTickMultiplierFieldSpecified = value;
                this.RaisePropertyChanged("MinorTickMultiplierSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public int PixelTickInterval {
            get {
                return this.pixelTickIntervalField;
            }
            set {
                this.pixelTickIntervalField = value;
                this.RaisePropertyChanged("PixelTickInterval");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PixelTickIntervalSpecified {
            get {
                return this.pixelTickIntervalFieldSpecified;
            }
            set {
                this.pixelTickIntervalFieldSpecified = value;
                this.RaisePropertyChanged("PixelTickIntervalSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool ShowAxis {
            get {
                return this.showAxisField;
            }
            set {
                this.showAxisField = value;
                this.RaisePropertyChanged("ShowAxis");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowAxisSpecified {
            get {
                return this.showAxisFieldSpecified;
            }
            set {
                this.showAxisFieldSpecified = value;
                this.RaisePropertyChanged("ShowAxisSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool ShowGridLines {
            get {
                return this.showGridLinesField;
            }
            set {
                this.showGridLinesField = value;
                this.RaisePropertyChanged("ShowGridLines");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowGridLinesSpecified {
            get {
                return this.showGridLinesFieldSpecified;
            }
            set {
                this.showGridLinesFieldSpecified = value;
                this.RaisePropertyChanged("ShowGridLinesSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool ShowLabels {
            get {
                return this.showLabelsField;
            }
            set {
                this.showLabelsField = value;
                this.RaisePropertyChanged("ShowLabels");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowLabelsSpecified {
            get {
                return this.showLabelsFieldSpecified;
            }
            set {
                this.showLabelsFieldSpecified = value;
                this.RaisePropertyChanged("ShowLabelsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool ShowMajorTicks {
            get {
                return this.showMajorTicksField;
            }
            set {
                this.showMajorTicksField = value;
                this.RaisePropertyChanged("ShowMajorTicks");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowMajorTicksSpecified {
            get {
                return this.showMajorTicksFieldSpecified;
            }
            set {
                this.showMajorTicksFieldSpecified = value;
                this.RaisePropertyChanged("ShowMajorTicksSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool ShowMinorTicks {
            get {
                return this.showMinorTicksField;
            }
            set {
                this.showMinorTicksField = value;
                this.RaisePropertyChanged("ShowMinorTicks");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowMinorTicksSpecified {
            get {
                return this.showMinorTicksFieldSpecified;
            }
            set {
                this.showMinorTicksFieldSpecified = value;
                this.RaisePropertyChanged("ShowMinorTicksSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool ShowOnlyIntegerLabels {
            get {
                return this.showOnlyIntegerLabelsField;
            }
            set {
                this.showOnlyIntegerLabelsField = value;
                this.RaisePropertyChanged("ShowOnlyIntegerLabels");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowOnlyIntegerLabelsSpecified {
            get {
                return this.showOnlyIntegerLabelsFieldSpecified;
            }
            set {
                this.showOnlyIntegerLabelsFieldSpecified = value;
                this.RaisePropertyChanged("ShowOnlyIntegerLabelsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool ShowStripLines {
            get {
                return this.showStripLinesField;
            }
            set {
                this.showStripLinesField = value;
                this.RaisePropertyChanged("ShowStripLines");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowStripLinesSpecified {
            get {
                return this.showStripLinesFieldSpecified;
            }
            set {
                this.showStripLinesFieldSpecified = value;
                this.RaisePropertyChanged("ShowStripLinesSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public bool ShowZeroLine {
            get {
                return this.showZeroLineField;
            }
            set {
                this.showZeroLineField = value;
                this.RaisePropertyChanged("ShowZeroLine");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowZeroLineSpecified {
            get {
                return this.showZeroLineFieldSpecified;
            }
            set {
                this.showZeroLineFieldSpecified = value;
                this.RaisePropertyChanged("ShowZeroLineSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public bool StartFromZero {
            get {
                return this.startFromZeroField;
            }
            set {
                this.startFromZeroField = value;
                this.RaisePropertyChanged("StartFromZero");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartFromZeroSpecified {
            get {
                return this.startFromZeroFieldSpecified;
            }
            set {
                this.startFromZeroFieldSpecified = value;
                this.RaisePropertyChanged("StartFromZeroSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public double Step {
            get {
                return this.stepField;
            }
            set {
                this.stepField = value;
                this.RaisePropertyChanged("Step");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StepSpecified {
            get {
                return this.stepFieldSpecified;
            }
            set {
                this.stepFieldSpecified = value;
                this.RaisePropertyChanged("StepSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
                this.RaisePropertyChanged("Title");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public string TitleStyleName {
            get {
                return this.titleStyleNameField;
            }
            set {
                this.titleStyleNameField = value;
                this.RaisePropertyChanged("TitleStyleName");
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
