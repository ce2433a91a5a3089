using System.Xml.Serialization;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="DataServiceNamespace")]
    public class BaseDataDefinition : object, System.ComponentModel.INotifyPropertyChanged {
        
        private ESubAggregationMode aggregationModeField;

        private bool aggregationModeFieldSpecified;

        private bool autoChangeBreakdownField;

        private bool autoChangeBreakdownFieldSpecified;

        private bool autoZoomField;

        private bool autoZoomFieldSpecified;

        private string breakdownSeriesIdField;

        private ECalculateTotalAmountMode calculateTotalAmountModeField;

        private bool calculateTotalAmountModeFieldSpecified;

        private bool customDisplaySettingsField;

        private bool customDisplaySettingsFieldSpecified;

        private EDateTimeFormatType dateTimeFormatField;

        private bool dateTimeFormatFieldSpecified;

        private bool disableDatabaseProcessingField;

        private bool disableDatabaseProcessingFieldSpecified;

        private bool disableInMemoryProcessingField;

        private bool disableInMemoryProcessingFieldSpecified;

        private bool disableSeriesOptimizationField;

        private bool disableSeriesOptimizationFieldSpecified;

        private bool disableSingleQueryOptimizationField;

        private bool disableSingleQueryOptimizationFieldSpecified;

        private bool disableTotalAmountCalculationField;

        private bool disableTotalAmountCalculationFieldSpecified;

        private bool displayAllRecordsOnLatestLevelField;

        private bool displayAllRecordsOnLatestLevelFieldSpecified;

        private DrillDownFilter drillDownFilterField;

        private string drillDownToRecordSeriesIdField;

        private BaseDrillDown[] drillDownsField;

        private string emptyDimensionNameField;

        private FilterItem filterItemField;

        private bool hideDataUntilSpecialDimensionSetField;

        private bool hideDataUntilSpecialDimensionSetFieldSpecified;

        private bool hideDataUntilSpecialGroupFilterSetField;

        private bool hideDataUntilSpecialGroupFilterSetFieldSpecified;

        private bool hideOthersIfEmptyField;

        private bool hideOthersIfEmptyFieldSpecified;

        private bool ignoreCacheField;

        private bool ignoreCacheFieldSpecified;

        private bool isLoggingEnabledField;

        private bool isLoggingEnabledFieldSpecified;

        private int maxDataPointsField;

        private bool maxDataPointsFieldSpecified;

        private int maxScatterChunksField;

        private bool maxScatterChunksFieldSpecified;

        private ProcessAgingRanges processAgingRangesField;

        private ChartRange[] rangesField;

        private DimensionFilter selectedFilterField;

        private BaseSeries[] seriesField;

        private EShowAllDimensionValues showAllDimensionValuesField;

        private bool showAllDimensionValuesFieldSpecified;

        private EShowAllTimeIntervals showAllTimeIntervalsField;

        private bool showAllTimeIntervalsFieldSpecified;

        private bool showUndefinedBreakdownField;

        private bool showUndefinedBreakdownFieldSpecified;

        private SortParameter[] sortingField;

        private string specialDimensionIdField;

        private string specialFilterGroupField;

        private EShowSummaryMode summaryModeField;

        private bool summaryModeFieldSpecified;

        private TimeSettings timeSettingsField;

        private bool useParallelGroupingOnNodeField;

        private bool useParallelGroupingOnNodeFieldSpecified;

        private string xAxisSeriesIdField;

        private string yAxisSeriesIdField;

        private ZoomInfo[] zoomStackField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ESubAggregationMode AggregationMode {
            get {
                return this.aggregationModeField;
            }
            set {
                this.aggregationModeField = value;
                this.RaisePropertyChanged("AggregationMode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AggregationModeSpecified {
            get {
                return this.aggregationModeFieldSpecified;
            }
            set {
                this.aggregationModeFieldSpecified = value;
                this.RaisePropertyChanged("AggregationModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool AutoChangeBreakdown {
            get {
                return this.autoChangeBreakdownField;
            }
            set {
                this.autoChangeBreakdownField = value;
                this.RaisePropertyChanged("AutoChangeBreakdown");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoChangeBreakdownSpecified {
            get {
                return this.autoChangeBreakdownFieldSpecified;
            }
            set {
                this.autoChangeBreakdownFieldSpecified = value;
                this.RaisePropertyChanged("AutoChangeBreakdownSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool AutoZoom {
            get {
                return this.autoZoomField;
            }
            set {
                this.autoZoomField = value;
                this.RaisePropertyChanged("AutoZoom");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoZoomSpecified {
            get {
                return this.autoZoomFieldSpecified;
            }
            set {
                this.autoZoomFieldSpecified = value;
                this.RaisePropertyChanged("AutoZoomSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string BreakdownSeriesId {
            get {
                return this.breakdownSeriesIdField;
            }
            set {
                this.breakdownSeriesIdField = value;
                this.RaisePropertyChanged("BreakdownSeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public ECalculateTotalAmountMode CalculateTotalAmountMode {
            get {
                return this.calculateTotalAmountModeField;
            }
            set {
                this.calculateTotalAmountModeField = value;
                this.RaisePropertyChanged("CalculateTotalAmountMode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalculateTotalAmountModeSpecified {
            get {
                return this.calculateTotalAmountModeFieldSpecified;
            }
            set {
                this.calculateTotalAmountModeFieldSpecified = value;
                this.RaisePropertyChanged("CalculateTotalAmountModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool CustomDisplaySettings {
            get {
                return this.customDisplaySettingsField;
            }
            set {
                this.customDisplaySettingsField = value;
                this.RaisePropertyChanged("CustomDisplaySettings");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CustomDisplaySettingsSpecified {
            get {
                return this.customDisplaySettingsFieldSpecified;
            }
            set {
                this.customDisplaySettingsFieldSpecified = value;
                this.RaisePropertyChanged("CustomDisplaySettingsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public EDateTimeFormatType DateTimeFormat {
            get {
                return this.dateTimeFormatField;
            }
            set {
                this.dateTimeFormatField = value;
                this.RaisePropertyChanged("DateTimeFormat");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTimeFormatSpecified {
            get {
                return this.dateTimeFormatFieldSpecified;
            }
            set {
                this.dateTimeFormatFieldSpecified = value;
                this.RaisePropertyChanged("DateTimeFormatSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool DisableDatabaseProcessing {
            get {
                return this.disableDatabaseProcessingField;
            }
            set {
                this.disableDatabaseProcessingField = value;
                this.RaisePropertyChanged("DisableDatabaseProcessing");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableDatabaseProcessingSpecified {
            get {
                return this.disableDatabaseProcessingFieldSpecified;
            }
            set {
                this.disableDatabaseProcessingFieldSpecified = value;
                this.RaisePropertyChanged("DisableDatabaseProcessingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool DisableInMemoryProcessing {
            get {
                return this.disableInMemoryProcessingField;
            }
            set {
                this.disableInMemoryProcessingField = value;
                this.RaisePropertyChanged("DisableInMemoryProcessing");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableInMemoryProcessingSpecified {
            get {
                return this.disableInMemoryProcessingFieldSpecified;
            }
            set {
                this.disableInMemoryProcessingFieldSpecified = value;
                this.RaisePropertyChanged("DisableInMemoryProcessingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool DisableSeriesOptimization {
            get {
                return this.disableSeriesOptimizationField;
            }
            set {
                this.disableSeriesOptimizationField = value;
                this.RaisePropertyChanged("DisableSeriesOptimization");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableSeriesOptimizationSpecified {
            get {
                return this.disableSeriesOptimizationFieldSpecified;
            }
            set {
                this.disableSeriesOptimizationFieldSpecified = value;
                this.RaisePropertyChanged("DisableSeriesOptimizationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool DisableSingleQueryOptimization {
            get {
                return this.disableSingleQueryOptimizationField;
            }
            set {
                this.disableSingleQueryOptimizationField = value;
                this.RaisePropertyChanged("DisableSingleQueryOptimization");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableSingleQueryOptimizationSpecified {
            get {
                return this.disableSingleQueryOptimizationFieldSpecified;
            }
            set {
                this.disableSingleQueryOptimizationFieldSpecified = value;
                this.RaisePropertyChanged("DisableSingleQueryOptimizationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool DisableTotalAmountCalculation {
            get {
                return this.disableTotalAmountCalculationField;
            }
            set {
                this.disableTotalAmountCalculationField = value;
                this.RaisePropertyChanged("DisableTotalAmountCalculation");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableTotalAmountCalculationSpecified {
            get {
                return this.disableTotalAmountCalculationFieldSpecified;
            }
            set {
                this.disableTotalAmountCalculationFieldSpecified = value;
                this.RaisePropertyChanged("DisableTotalAmountCalculationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool DisplayAllRecordsOnLatestLevel {
            get {
                return this.displayAllRecordsOnLatestLevelField;
            }
            set {
                this.displayAllRecordsOnLatestLevelField = value;
                this.RaisePropertyChanged("DisplayAllRecordsOnLatestLevel");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisplayAllRecordsOnLatestLevelSpecified {
            get {
                return this.displayAllRecordsOnLatestLevelFieldSpecified;
            }
            set {
                this.displayAllRecordsOnLatestLevelFieldSpecified = value;
                this.RaisePropertyChanged("DisplayAllRecordsOnLatestLevelSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public DrillDownFilter DrillDownFilter {
            get {
                return this.drillDownFilterField;
            }
            set {
                this.drillDownFilterField = value;
                this.RaisePropertyChanged("DrillDownFilter");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public string DrillDownToRecordSeriesId {
            get {
                return this.drillDownToRecordSeriesIdField;
            }
            set {
                this.drillDownToRecordSeriesIdField = value;
                this.RaisePropertyChanged("DrillDownToRecordSeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=15)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
        public BaseDrillDown[] DrillDowns {
            get {
                return this.drillDownsField;
            }
            set {
                this.drillDownsField = value;
                this.RaisePropertyChanged("DrillDowns");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string EmptyDimensionName {
            get {
                return this.emptyDimensionNameField;
            }
            set {
                this.emptyDimensionNameField = value;
                this.RaisePropertyChanged("EmptyDimensionName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public FilterItem FilterItem {
            get {
                return this.filterItemField;
            }
            set {
                this.filterItemField = value;
                this.RaisePropertyChanged("FilterItem");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public bool HideDataUntilSpecialDimensionSet {
            get {
                return this.hideDataUntilSpecialDimensionSetField;
            }
            set {
                this.hideDataUntilSpecialDimensionSetField = value;
                this.RaisePropertyChanged("HideDataUntilSpecialDimensionSet");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideDataUntilSpecialDimensionSetSpecified {
            get {
                return this.hideDataUntilSpecialDimensionSetFieldSpecified;
            }
            set {
                this.hideDataUntilSpecialDimensionSetFieldSpecified = value;
                this.RaisePropertyChanged("HideDataUntilSpecialDimensionSetSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public bool HideDataUntilSpecialGroupFilterSet {
            get {
                return this.hideDataUntilSpecialGroupFilterSetField;
            }
            set {
                this.hideDataUntilSpecialGroupFilterSetField = value;
                this.RaisePropertyChanged("HideDataUntilSpecialGroupFilterSet");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideDataUntilSpecialGroupFilterSetSpecified {
            get {
                return this.hideDataUntilSpecialGroupFilterSetFieldSpecified;
            }
            set {
                this.hideDataUntilSpecialGroupFilterSetFieldSpecified = value;
                this.RaisePropertyChanged("HideDataUntilSpecialGroupFilterSetSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public bool HideOthersIfEmpty {
            get {
                return this.hideOthersIfEmptyField;
            }
            set {
                this.hideOthersIfEmptyField = value;
                this.RaisePropertyChanged("HideOthersIfEmpty");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideOthersIfEmptySpecified {
            get {
                return this.hideOthersIfEmptyFieldSpecified;
            }
            set {
                this.hideOthersIfEmptyFieldSpecified = value;
                this.RaisePropertyChanged("HideOthersIfEmptySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=21)]
        public bool IgnoreCache {
            get {
                return this.ignoreCacheField;
            }
            set {
                this.ignoreCacheField = value;
                this.RaisePropertyChanged("IgnoreCache");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreCacheSpecified {
            get {
                return this.ignoreCacheFieldSpecified;
            }
            set {
                this.ignoreCacheFieldSpecified = value;
                this.RaisePropertyChanged("IgnoreCacheSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public bool IsLoggingEnabled {
            get {
                return this.isLoggingEnabledField;
            }
            set {
                this.isLoggingEnabledField = value;
                this.RaisePropertyChanged("IsLoggingEnabled");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLoggingEnabledSpecified {
            get {
                return this.isLoggingEnabledFieldSpecified;
            }
            set {
                this.isLoggingEnabledFieldSpecified = value;
                this.RaisePropertyChanged("IsLoggingEnabledSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=23)]
        public int MaxDataPoints {
            get {
                return this.maxDataPointsField;
            }
            set {
                this.maxDataPointsField = value;
                this.RaisePropertyChanged("MaxDataPoints");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxDataPointsSpecified {
            get {
                return this.maxDataPointsFieldSpecified;
            }
            set {
                this.maxDataPointsFieldSpecified = value;
                this.RaisePropertyChanged("MaxDataPointsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=24)]
        public int MaxScatterChunks {
            get {
                return this.maxScatterChunksField;
            }
            set {
                this.maxScatterChunksField = value;
                this.RaisePropertyChanged("MaxScatterChunks");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxScatterChunksSpecified {
            get {
                return this.maxScatterChunksFieldSpecified;
            }
            set {
                this.maxScatterChunksFieldSpecified = value;
                this.RaisePropertyChanged("MaxScatterChunksSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=25)]
        public ProcessAgingRanges ProcessAgingRanges {
            get {
                return this.processAgingRangesField;
            }
            set {
                this.processAgingRangesField = value;
                this.RaisePropertyChanged("ProcessAgingRanges");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=26)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
        public ChartRange[] Ranges {
            get {
                return this.rangesField;
            }
            set {
                this.rangesField = value;
                this.RaisePropertyChanged("Ranges");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=27)]
        public DimensionFilter SelectedFilter {
            get {
                return this.selectedFilterField;
            }
            set {
                this.selectedFilterField = value;
                this.RaisePropertyChanged("SelectedFilter");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=28)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
        public BaseSeries[] Series {
            get {
                return this.seriesField;
            }
            set {
                this.seriesField = value;
                this.RaisePropertyChanged("Series");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=29)]
        public EShowAllDimensionValues ShowAllDimensionValues {
            get {
                return this.showAllDimensionValuesField;
            }
            set {
                this.showAllDimensionValuesField = value;
                this.RaisePropertyChanged("ShowAllDimensionValues");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowAllDimensionValuesSpecified {
            get {
                return this.showAllDimensionValuesFieldSpecified;
            }
            set {
                this.showAllDimensionValuesFieldSpecified = value;
                this.RaisePropertyChanged("ShowAllDimensionValuesSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=30)]
        public EShowAllTimeIntervals ShowAllTimeIntervals {
            get {
                return this.showAllTimeIntervalsField;
            }
            set {
                this.showAllTimeIntervalsField = value;
                this.RaisePropertyChanged("ShowAllTimeIntervals");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowAllTimeIntervalsSpecified {
            get {
                return this.showAllTimeIntervalsFieldSpecified;
            }
            set {
                this.showAllTimeIntervalsFieldSpecified = value;
                this.RaisePropertyChanged("ShowAllTimeIntervalsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=31)]
        public bool ShowUndefinedBreakdown {
            get {
                return this.showUndefinedBreakdownField;
            }
            set {
                this.showUndefinedBreakdownField = value;
                this.RaisePropertyChanged("ShowUndefinedBreakdown");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowUndefinedBreakdownSpecified {
            get {
                return this.showUndefinedBreakdownFieldSpecified;
            }
            set {
                this.showUndefinedBreakdownFieldSpecified = value;
                this.RaisePropertyChanged("ShowUndefinedBreakdownSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=32)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
        public SortParameter[] Sorting {
            get {
                return this.sortingField;
            }
            set {
                this.sortingField = value;
                this.RaisePropertyChanged("Sorting");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=33)]
        public string SpecialDimensionId {
            get {
                return this.specialDimensionIdField;
            }
            set {
                this.specialDimensionIdField = value;
                this.RaisePropertyChanged("SpecialDimensionId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=34)]
        public string SpecialFilterGroup {
            get {
                return this.specialFilterGroupField;
            }
            set {
                this.specialFilterGroupField = value;
                this.RaisePropertyChanged("SpecialFilterGroup");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=35)]
        public EShowSummaryMode SummaryMode {
            get {
                return this.summaryModeField;
            }
            set {
                this.summaryModeField = value;
                this.RaisePropertyChanged("SummaryMode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SummaryModeSpecified {
            get {
                return this.summaryModeFieldSpecified;
            }
            set {
                this.summaryModeFieldSpecified = value;
                this.RaisePropertyChanged("SummaryModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=36)]
        public TimeSettings TimeSettings {
            get {
                return this.timeSettingsField;
            }
            set {
                this.timeSettingsField = value;
                this.RaisePropertyChanged("TimeSettings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=37)]
        public bool UseParallelGroupingOnNode {
            get {
                return this.useParallelGroupingOnNodeField;
            }
            set {
                this.useParallelGroupingOnNodeField = value;
                this.RaisePropertyChanged("UseParallelGroupingOnNode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseParallelGroupingOnNodeSpecified {
            get {
                return this.useParallelGroupingOnNodeFieldSpecified;
            }
            set {
                this.useParallelGroupingOnNodeFieldSpecified = value;
                this.RaisePropertyChanged("UseParallelGroupingOnNodeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=38)]
        public string XAxisSeriesId {
            get {
                return this.xAxisSeriesIdField;
            }
            set {
                this.xAxisSeriesIdField = value;
                this.RaisePropertyChanged("XAxisSeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=39)]
        public string YAxisSeriesId {
            get {
                return this.yAxisSeriesIdField;
            }
            set {
                this.yAxisSeriesIdField = value;
                this.RaisePropertyChanged("YAxisSeriesId");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=40)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
        public ZoomInfo[] ZoomStack {
            get {
                return this.zoomStackField;
            }
            set {
                this.zoomStackField = value;
                this.RaisePropertyChanged("ZoomStack");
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
