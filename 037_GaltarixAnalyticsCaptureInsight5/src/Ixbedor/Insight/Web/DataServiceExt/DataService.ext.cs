namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlType(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class SortParameter : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EOrderByDirection directionField;
        
        private bool directionFieldSpecified;
        
        private string seriesIdField;
        
        private bool sortByTranslationField;
        
        private bool sortByTranslationFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EOrderByDirection Direction {
            get {
                return this.directionField;
            }
            set {
                this.directionField = value;
                this.RaisePropertyChanged("Direction");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DirectionSpecified {
            get {
                return this.directionFieldSpecified;
            }
            set {
                this.directionFieldSpecified = value;
                this.RaisePropertyChanged("DirectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string SeriesId {
            get {
                return this.seriesIdField;
            }
            set {
                this.seriesIdField = value;
                this.RaisePropertyChanged("SeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool SortByTranslation {
            get {
                return this.sortByTranslationField;
            }
            set {
                this.sortByTranslationField = value;
                this.RaisePropertyChanged("SortByTranslation");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SortByTranslationSpecified {
            get {
                return this.sortByTranslationFieldSpecified;
            }
            set {
                this.sortByTranslationFieldSpecified = value;
                this.RaisePropertyChanged("SortByTranslationSpecified");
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
    [System.Xml.Serialization.XmlType(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public class ProcessAgingRanges : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string maxColorField;
        
        private ProcessAgingRange[] rangesField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string MaxColor {
            get {
                return this.maxColorField;
            }
            set {
                this.maxColorField = value;
                this.RaisePropertyChanged("MaxColor");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        public ProcessAgingRange[] Ranges {
            get {
                return this.rangesField;
            }
            set {
                this.rangesField = value;
                this.RaisePropertyChanged("Ranges");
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
    [System.Xml.Serialization.XmlType(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public class ProcessAgingRange : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string colorField;
        
        private DateTimeDuration durationField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
                this.RaisePropertyChanged("Color");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public DateTimeDuration Duration {
            get {
                return this.durationField;
            }
            set {
                this.durationField = value;
                this.RaisePropertyChanged("Duration");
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
    [System.Xml.Serialization.XmlType(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common.TypeUtils")]
    public class DateTimeDuration : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int intervalCountField;
        
        private bool intervalCountFieldSpecified;
        
        private ETimeInterval intervalTypeField;
        
        private bool intervalTypeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int IntervalCount {
            get {
                return this.intervalCountField;
            }
            set {
                this.intervalCountField = value;
                this.RaisePropertyChanged("IntervalCount");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalCountSpecified {
            get {
                return this.intervalCountFieldSpecified;
            }
            set {
                this.intervalCountFieldSpecified = value;
                this.RaisePropertyChanged("IntervalCountSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ETimeInterval IntervalType {
            get {
                return this.intervalTypeField;
            }
            set {
                this.intervalTypeField = value;
                this.RaisePropertyChanged("IntervalType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalTypeSpecified {
            get {
                return this.intervalTypeFieldSpecified;
            }
            set {
                this.intervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("IntervalTypeSpecified");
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
    [System.Xml.Serialization.XmlType(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class ChartRange : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string colorField;
        
        private string parameterIdField;
        
        private string seriesIdField;
        
        private EThresholdAppearance thresholdAppearanceField;
        
        private bool thresholdAppearanceFieldSpecified;
        
        private EThresholdType thresholdTypeField;
        
        private bool thresholdTypeFieldSpecified;
        
        private double valueField;
        
        private bool valueFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
                this.RaisePropertyChanged("Color");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ParameterId {
            get {
                return this.parameterIdField;
            }
            set {
                this.parameterIdField = value;
                this.RaisePropertyChanged("ParameterId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string SeriesId {
            get {
                return this.seriesIdField;
            }
            set {
                this.seriesIdField = value;
                this.RaisePropertyChanged("SeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public EThresholdAppearance ThresholdAppearance {
            get {
                return this.thresholdAppearanceField;
            }
            set {
                this.thresholdAppearanceField = value;
                this.RaisePropertyChanged("ThresholdAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ThresholdAppearanceSpecified {
            get {
                return this.thresholdAppearanceFieldSpecified;
            }
            set {
                this.thresholdAppearanceFieldSpecified = value;
                this.RaisePropertyChanged("ThresholdAppearanceSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public EThresholdType ThresholdType {
            get {
                return this.thresholdTypeField;
            }
            set {
                this.thresholdTypeField = value;
                this.RaisePropertyChanged("ThresholdType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ThresholdTypeSpecified {
            get {
                return this.thresholdTypeFieldSpecified;
            }
            set {
                this.thresholdTypeFieldSpecified = value;
                this.RaisePropertyChanged("ThresholdTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
                this.RaisePropertyChanged("Value");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get {
                return this.valueFieldSpecified;
            }
            set {
                this.valueFieldSpecified = value;
                this.RaisePropertyChanged("ValueSpecified");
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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessAttributeSeries))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TTSeries))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordSeries))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricSeries))]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlType(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public class BaseSeries : object, System.ComponentModel.INotifyPropertyChanged {
        
        private SeriesAppearance appearanceField;
        
        private bool chartSeriesOnlyField;
        
        private bool chartSeriesOnlyFieldSpecified;
        
        private SeriesDataDefinition dataDefinitionField;
        
        private DimensionFilter dimensionFilterField;
        
        private bool gridSeriesOnlyField;
        
        private bool gridSeriesOnlyFieldSpecified;
        
        private bool groupCellsField;
        
        private bool groupCellsFieldSpecified;
        
        private bool inUseField;
        
        private bool inUseFieldSpecified;
        
        private bool isSortableField;
        
        private bool isSortableFieldSpecified;
        
        private int levelField;
        
        private bool levelFieldSpecified;
        
        private bool noExcelExportField;
        
        private bool noExcelExportFieldSpecified;
        
        private bool requestDataField;
        
        private bool requestDataFieldSpecified;
        
        private string seriesIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public SeriesAppearance Appearance {
            get {
                return this.appearanceField;
            }
            set {
                this.appearanceField = value;
                this.RaisePropertyChanged("Appearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool ChartSeriesOnly {
            get {
                return this.chartSeriesOnlyField;
            }
            set {
                this.chartSeriesOnlyField = value;
                this.RaisePropertyChanged("ChartSeriesOnly");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChartSeriesOnlySpecified {
            get {
                return this.chartSeriesOnlyFieldSpecified;
            }
            set {
                this.chartSeriesOnlyFieldSpecified = value;
                this.RaisePropertyChanged("ChartSeriesOnlySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public SeriesDataDefinition DataDefinition {
            get {
                return this.dataDefinitionField;
            }
            set {
                this.dataDefinitionField = value;
                this.RaisePropertyChanged("DataDefinition");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public DimensionFilter DimensionFilter {
            get {
                return this.dimensionFilterField;
            }
            set {
                this.dimensionFilterField = value;
                this.RaisePropertyChanged("DimensionFilter");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool GridSeriesOnly {
            get {
                return this.gridSeriesOnlyField;
            }
            set {
                this.gridSeriesOnlyField = value;
                this.RaisePropertyChanged("GridSeriesOnly");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GridSeriesOnlySpecified {
            get {
                return this.gridSeriesOnlyFieldSpecified;
            }
            set {
                this.gridSeriesOnlyFieldSpecified = value;
                this.RaisePropertyChanged("GridSeriesOnlySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool GroupCells {
            get {
                return this.groupCellsField;
            }
            set {
                this.groupCellsField = value;
                this.RaisePropertyChanged("GroupCells");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupCellsSpecified {
            get {
                return this.groupCellsFieldSpecified;
            }
            set {
                this.groupCellsFieldSpecified = value;
                this.RaisePropertyChanged("GroupCellsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool IsSortable {
            get {
                return this.isSortableField;
            }
            set {
                this.isSortableField = value;
                this.RaisePropertyChanged("IsSortable");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSortableSpecified {
            get {
                return this.isSortableFieldSpecified;
            }
            set {
                this.isSortableFieldSpecified = value;
                this.RaisePropertyChanged("IsSortableSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
                this.RaisePropertyChanged("Level");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LevelSpecified {
            get {
                return this.levelFieldSpecified;
            }
            set {
                this.levelFieldSpecified = value;
                this.RaisePropertyChanged("LevelSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool NoExcelExport {
            get {
                return this.noExcelExportField;
            }
            set {
                this.noExcelExportField = value;
                this.RaisePropertyChanged("NoExcelExport");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoExcelExportSpecified {
            get {
                return this.noExcelExportFieldSpecified;
            }
            set {
                this.noExcelExportFieldSpecified = value;
                this.RaisePropertyChanged("NoExcelExportSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool RequestData {
            get {
                return this.requestDataField;
            }
            set {
                this.requestDataField = value;
                this.RaisePropertyChanged("RequestData");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequestDataSpecified {
            get {
                return this.requestDataFieldSpecified;
            }
            set {
                this.requestDataFieldSpecified = value;
                this.RaisePropertyChanged("RequestDataSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string SeriesId {
            get {
                return this.seriesIdField;
            }
            set {
                this.seriesIdField = value;
                this.RaisePropertyChanged("SeriesId");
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
