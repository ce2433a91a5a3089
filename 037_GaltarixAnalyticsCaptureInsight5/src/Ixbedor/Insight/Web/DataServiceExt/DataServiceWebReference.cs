namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class SparkSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string drillDownIdField;
        
        private bool showFirstPointIndicatorField;
        
        private bool showFirstPointIndicatorFieldSpecified;
        
        private bool showHighPointIndicatorField;
        
        private bool showHighPointIndicatorFieldSpecified;
        
        private bool showLastPointIndicatorField;
        
        private bool showLastPointIndicatorFieldSpecified;
        
        private bool showLowPointIndicatorField;
        
        private bool showLowPointIndicatorFieldSpecified;
        
        private bool showMarkersField;
        
        private bool showMarkersFieldSpecified;
        
        private bool showNegativePointIndicatorField;
        
        private bool showNegativePointIndicatorFieldSpecified;
        
        private SparkTimeSettings sparkTimeSettingsField;
        
        private ESparkType sparkTypeField;
        
        private bool sparkTypeFieldSpecified;
        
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
        public bool ShowFirstPointIndicator {
            get {
                return this.showFirstPointIndicatorField;
            }
            set {
                this.showFirstPointIndicatorField = value;
                this.RaisePropertyChanged("ShowFirstPointIndicator");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowFirstPointIndicatorSpecified {
            get {
                return this.showFirstPointIndicatorFieldSpecified;
            }
            set {
                this.showFirstPointIndicatorFieldSpecified = value;
                this.RaisePropertyChanged("ShowFirstPointIndicatorSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool ShowHighPointIndicator {
            get {
                return this.showHighPointIndicatorField;
            }
            set {
                this.showHighPointIndicatorField = value;
                this.RaisePropertyChanged("ShowHighPointIndicator");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowHighPointIndicatorSpecified {
            get {
                return this.showHighPointIndicatorFieldSpecified;
            }
            set {
                this.showHighPointIndicatorFieldSpecified = value;
                this.RaisePropertyChanged("ShowHighPointIndicatorSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool ShowLastPointIndicator {
            get {
                return this.showLastPointIndicatorField;
            }
            set {
                this.showLastPointIndicatorField = value;
                this.RaisePropertyChanged("ShowLastPointIndicator");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowLastPointIndicatorSpecified {
            get {
                return this.showLastPointIndicatorFieldSpecified;
            }
            set {
                this.showLastPointIndicatorFieldSpecified = value;
                this.RaisePropertyChanged("ShowLastPointIndicatorSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool ShowLowPointIndicator {
            get {
                return this.showLowPointIndicatorField;
            }
            set {
                this.showLowPointIndicatorField = value;
                this.RaisePropertyChanged("ShowLowPointIndicator");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowLowPointIndicatorSpecified {
            get {
                return this.showLowPointIndicatorFieldSpecified;
            }
            set {
                this.showLowPointIndicatorFieldSpecified = value;
                this.RaisePropertyChanged("ShowLowPointIndicatorSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool ShowMarkers {
            get {
                return this.showMarkersField;
            }
            set {
                this.showMarkersField = value;
                this.RaisePropertyChanged("ShowMarkers");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowMarkersSpecified {
            get {
                return this.showMarkersFieldSpecified;
            }
            set {
                this.showMarkersFieldSpecified = value;
                this.RaisePropertyChanged("ShowMarkersSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool ShowNegativePointIndicator {
            get {
                return this.showNegativePointIndicatorField;
            }
            set {
                this.showNegativePointIndicatorField = value;
                this.RaisePropertyChanged("ShowNegativePointIndicator");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowNegativePointIndicatorSpecified {
            get {
                return this.showNegativePointIndicatorFieldSpecified;
            }
            set {
                this.showNegativePointIndicatorFieldSpecified = value;
                this.RaisePropertyChanged("ShowNegativePointIndicatorSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public SparkTimeSettings SparkTimeSettings {
            get {
                return this.sparkTimeSettingsField;
            }
            set {
                this.sparkTimeSettingsField = value;
                this.RaisePropertyChanged("SparkTimeSettings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public ESparkType SparkType {
            get {
                return this.sparkTypeField;
            }
            set {
                this.sparkTypeField = value;
                this.RaisePropertyChanged("SparkType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SparkTypeSpecified {
            get {
                return this.sparkTypeFieldSpecified;
            }
            set {
                this.sparkTypeFieldSpecified = value;
                this.RaisePropertyChanged("SparkTypeSpecified");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class SparkTimeSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private DateTimeDuration intervalToTheEndPointField;
        
        private bool sameDurationAsChartField;
        
        private bool sameDurationAsChartFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public DateTimeDuration IntervalToTheEndPoint {
            get {
                return this.intervalToTheEndPointField;
            }
            set {
                this.intervalToTheEndPointField = value;
                this.RaisePropertyChanged("IntervalToTheEndPoint");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool SameDurationAsChart {
            get {
                return this.sameDurationAsChartField;
            }
            set {
                this.sameDurationAsChartField = value;
                this.RaisePropertyChanged("SameDurationAsChart");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SameDurationAsChartSpecified {
            get {
                return this.sameDurationAsChartFieldSpecified;
            }
            set {
                this.sameDurationAsChartFieldSpecified = value;
                this.RaisePropertyChanged("SameDurationAsChartSpecified");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class RecordRollUpMethod : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string displayTextField;
        
        private string referencedFieldField;
        
        private EStatementType rollUpTypeField;
        
        private bool rollUpTypeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DisplayText {
            get {
                return this.displayTextField;
            }
            set {
                this.displayTextField = value;
                this.RaisePropertyChanged("DisplayText");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ReferencedField {
            get {
                return this.referencedFieldField;
            }
            set {
                this.referencedFieldField = value;
                this.RaisePropertyChanged("ReferencedField");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EStatementType RollUpType {
            get {
                return this.rollUpTypeField;
            }
            set {
                this.rollUpTypeField = value;
                this.RaisePropertyChanged("RollUpType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RollUpTypeSpecified {
            get {
                return this.rollUpTypeFieldSpecified;
            }
            set {
                this.rollUpTypeFieldSpecified = value;
                this.RaisePropertyChanged("RollUpTypeSpecified");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class TimeSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private DocumentReferenceOfCalendarObjectVV0nBBdb calendarField;
        
        private EChartDateType chartDateTypeField;
        
        private bool chartDateTypeFieldSpecified;
        
        private bool customTimeSettingsField;
        
        private bool customTimeSettingsFieldSpecified;
        
        private DateTimeDuration durationField;
        
        private bool ignoreTimeFilterField;
        
        private bool ignoreTimeFilterFieldSpecified;
        
        private DateTimeInterval intervalField;
        
        private EIntervalMatching intervalMatchingField;
        
        private bool intervalMatchingFieldSpecified;
        
        private DocumentReferenceOfMetricwqKHTvmF metricField;
        
        private int preloadDurationField;
        
        private bool preloadDurationFieldSpecified;
        
        private bool previousField;
        
        private bool previousFieldSpecified;
        
        private string recordFieldIdField;
        
        private ERoundIntervalType roundEndPointIntervalTypeField;
        
        private bool roundEndPointIntervalTypeFieldSpecified;
        
        private ETimeInterval roundEndPointTimeIntervalTypeField;
        
        private bool roundEndPointTimeIntervalTypeFieldSpecified;
        
        private ERoundIntervalType roundIntervalTypeField;
        
        private bool roundIntervalTypeFieldSpecified;
        
        private ETimeInterval roundTimeIntervalTypeField;
        
        private bool roundTimeIntervalTypeFieldSpecified;
        
        private bool toCurrentDateField;
        
        private bool toCurrentDateFieldSpecified;
        
        private bool useCalendarYearField;
        
        private bool useCalendarYearFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public DocumentReferenceOfCalendarObjectVV0nBBdb Calendar {
            get {
                return this.calendarField;
            }
            set {
                this.calendarField = value;
                this.RaisePropertyChanged("Calendar");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public EChartDateType ChartDateType {
            get {
                return this.chartDateTypeField;
            }
            set {
                this.chartDateTypeField = value;
                this.RaisePropertyChanged("ChartDateType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChartDateTypeSpecified {
            get {
                return this.chartDateTypeFieldSpecified;
            }
            set {
                this.chartDateTypeFieldSpecified = value;
                this.RaisePropertyChanged("ChartDateTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool CustomTimeSettings {
            get {
                return this.customTimeSettingsField;
            }
            set {
                this.customTimeSettingsField = value;
                this.RaisePropertyChanged("CustomTimeSettings");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CustomTimeSettingsSpecified {
            get {
                return this.customTimeSettingsFieldSpecified;
            }
            set {
                this.customTimeSettingsFieldSpecified = value;
                this.RaisePropertyChanged("CustomTimeSettingsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public DateTimeDuration Duration {
            get {
                return this.durationField;
            }
            set {
                this.durationField = value;
                this.RaisePropertyChanged("Duration");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool IgnoreTimeFilter {
            get {
                return this.ignoreTimeFilterField;
            }
            set {
                this.ignoreTimeFilterField = value;
                this.RaisePropertyChanged("IgnoreTimeFilter");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreTimeFilterSpecified {
            get {
                return this.ignoreTimeFilterFieldSpecified;
            }
            set {
                this.ignoreTimeFilterFieldSpecified = value;
                this.RaisePropertyChanged("IgnoreTimeFilterSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public DateTimeInterval Interval {
            get {
                return this.intervalField;
            }
            set {
                this.intervalField = value;
                this.RaisePropertyChanged("Interval");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public EIntervalMatching IntervalMatching {
            get {
                return this.intervalMatchingField;
            }
            set {
                this.intervalMatchingField = value;
                this.RaisePropertyChanged("IntervalMatching");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalMatchingSpecified {
            get {
                return this.intervalMatchingFieldSpecified;
            }
            set {
                this.intervalMatchingFieldSpecified = value;
                this.RaisePropertyChanged("IntervalMatchingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public DocumentReferenceOfMetricwqKHTvmF Metric {
            get {
                return this.metricField;
            }
            set {
                this.metricField = value;
                this.RaisePropertyChanged("Metric");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int PreloadDuration {
            get {
                return this.preloadDurationField;
            }
            set {
                this.preloadDurationField = value;
                this.RaisePropertyChanged("PreloadDuration");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PreloadDurationSpecified {
            get {
                return this.preloadDurationFieldSpecified;
            }
            set {
                this.preloadDurationFieldSpecified = value;
                this.RaisePropertyChanged("PreloadDurationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool Previous {
            get {
                return this.previousField;
            }
            set {
                this.previousField = value;
                this.RaisePropertyChanged("Previous");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PreviousSpecified {
            get {
                return this.previousFieldSpecified;
            }
            set {
                this.previousFieldSpecified = value;
                this.RaisePropertyChanged("PreviousSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string RecordFieldId {
            get {
                return this.recordFieldIdField;
            }
            set {
                this.recordFieldIdField = value;
                this.RaisePropertyChanged("RecordFieldId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public ERoundIntervalType RoundEndPointIntervalType {
            get {
                return this.roundEndPointIntervalTypeField;
            }
            set {
                this.roundEndPointIntervalTypeField = value;
                this.RaisePropertyChanged("RoundEndPointIntervalType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundEndPointIntervalTypeSpecified {
            get {
                return this.roundEndPointIntervalTypeFieldSpecified;
            }
            set {
                this.roundEndPointIntervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("RoundEndPointIntervalTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public ETimeInterval RoundEndPointTimeIntervalType {
            get {
                return this.roundEndPointTimeIntervalTypeField;
            }
            set {
                this.roundEndPointTimeIntervalTypeField = value;
                this.RaisePropertyChanged("RoundEndPointTimeIntervalType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundEndPointTimeIntervalTypeSpecified {
            get {
                return this.roundEndPointTimeIntervalTypeFieldSpecified;
            }
            set {
                this.roundEndPointTimeIntervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("RoundEndPointTimeIntervalTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public ERoundIntervalType RoundIntervalType {
            get {
                return this.roundIntervalTypeField;
            }
            set {
                this.roundIntervalTypeField = value;
                this.RaisePropertyChanged("RoundIntervalType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundIntervalTypeSpecified {
            get {
                return this.roundIntervalTypeFieldSpecified;
            }
            set {
                this.roundIntervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("RoundIntervalTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public ETimeInterval RoundTimeIntervalType {
            get {
                return this.roundTimeIntervalTypeField;
            }
            set {
                this.roundTimeIntervalTypeField = value;
                this.RaisePropertyChanged("RoundTimeIntervalType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundTimeIntervalTypeSpecified {
            get {
                return this.roundTimeIntervalTypeFieldSpecified;
            }
            set {
                this.roundTimeIntervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("RoundTimeIntervalTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool ToCurrentDate {
            get {
                return this.toCurrentDateField;
            }
            set {
                this.toCurrentDateField = value;
                this.RaisePropertyChanged("ToCurrentDate");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToCurrentDateSpecified {
            get {
                return this.toCurrentDateFieldSpecified;
            }
            set {
                this.toCurrentDateFieldSpecified = value;
                this.RaisePropertyChanged("ToCurrentDateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool UseCalendarYear {
            get {
                return this.useCalendarYearField;
            }
            set {
                this.useCalendarYearField = value;
                this.RaisePropertyChanged("UseCalendarYear");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseCalendarYearSpecified {
            get {
                return this.useCalendarYearFieldSpecified;
            }
            set {
                this.useCalendarYearFieldSpecified = value;
                this.RaisePropertyChanged("UseCalendarYearSpecified");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class ZoomInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string descriptionField;
        
        private bool isZoomInField;
        
        private bool isZoomInFieldSpecified;
        
        private object[] xValuesField;
        
        private object[] yValuesField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
                this.RaisePropertyChanged("Description");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsZoomIn {
            get {
                return this.isZoomInField;
            }
            set {
                this.isZoomInField = value;
                this.RaisePropertyChanged("IsZoomIn");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsZoomInSpecified {
            get {
                return this.isZoomInFieldSpecified;
            }
            set {
                this.isZoomInFieldSpecified = value;
                this.RaisePropertyChanged("IsZoomInSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public object[] XValues {
            get {
                return this.xValuesField;
            }
            set {
                this.xValuesField = value;
                this.RaisePropertyChanged("XValues");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public object[] YValues {
            get {
                return this.yValuesField;
            }
            set {
                this.yValuesField = value;
                this.RaisePropertyChanged("YValues");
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
