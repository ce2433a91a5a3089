namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public partial class ActionDefinition : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EActionType actionTypeField;
        
        private bool actionTypeFieldSpecified;
        
        private bool appendSelectedValueToTitleField;
        
        private bool appendSelectedValueToTitleFieldSpecified;
        
        private EDefaultIntervalType defaultIntervalTypeField;
        
        private bool defaultIntervalTypeFieldSpecified;
        
        private string driverGroupField;
        
        private EEventType eventTypeField;
        
        private bool eventTypeFieldSpecified;
        
        private string[] excludeDimensionValuesField;
        
        private bool isScopedByDimensionField;
        
        private bool isScopedByDimensionFieldSpecified;
        
        private string multiselectionDriverGroupField;
        
        private string projectIdField;
        
        private string specialDimensionField;
        
        private string updateOnChangeDriverGroupField;
        
        private bool useCurrentDimensionField;
        
        private bool useCurrentDimensionFieldSpecified;
        
        private string viewIdField;
        
        private string viewNameField;
        
        private string viewOwnerIdField;
        
        private string windowTitleField;
        
        private bool zoomField;
        
        private bool zoomFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EActionType ActionType {
            get {
                return this.actionTypeField;
            }
            set {
                this.actionTypeField = value;
                this.RaisePropertyChanged("ActionType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ActionTypeSpecified {
            get {
                return this.actionTypeFieldSpecified;
            }
            set {
                this.actionTypeFieldSpecified = value;
                this.RaisePropertyChanged("ActionTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool AppendSelectedValueToTitle {
            get {
                return this.appendSelectedValueToTitleField;
            }
            set {
                this.appendSelectedValueToTitleField = value;
                this.RaisePropertyChanged("AppendSelectedValueToTitle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AppendSelectedValueToTitleSpecified {
            get {
                return this.appendSelectedValueToTitleFieldSpecified;
            }
            set {
                this.appendSelectedValueToTitleFieldSpecified = value;
                this.RaisePropertyChanged("AppendSelectedValueToTitleSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EDefaultIntervalType DefaultIntervalType {
            get {
                return this.defaultIntervalTypeField;
            }
            set {
                this.defaultIntervalTypeField = value;
                this.RaisePropertyChanged("DefaultIntervalType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultIntervalTypeSpecified {
            get {
                return this.defaultIntervalTypeFieldSpecified;
            }
            set {
                this.defaultIntervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("DefaultIntervalTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DriverGroup {
            get {
                return this.driverGroupField;
            }
            set {
                this.driverGroupField = value;
                this.RaisePropertyChanged("DriverGroup");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public EEventType EventType {
            get {
                return this.eventTypeField;
            }
            set {
                this.eventTypeField = value;
                this.RaisePropertyChanged("EventType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventTypeSpecified {
            get {
                return this.eventTypeFieldSpecified;
            }
            set {
                this.eventTypeFieldSpecified = value;
                this.RaisePropertyChanged("EventTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] ExcludeDimensionValues {
            get {
                return this.excludeDimensionValuesField;
            }
            set {
                this.excludeDimensionValuesField = value;
                this.RaisePropertyChanged("ExcludeDimensionValues");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool IsScopedByDimension {
            get {
                return this.isScopedByDimensionField;
            }
            set {
                this.isScopedByDimensionField = value;
                this.RaisePropertyChanged("IsScopedByDimension");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsScopedByDimensionSpecified {
            get {
                return this.isScopedByDimensionFieldSpecified;
            }
            set {
                this.isScopedByDimensionFieldSpecified = value;
                this.RaisePropertyChanged("IsScopedByDimensionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string MultiselectionDriverGroup {
            get {
                return this.multiselectionDriverGroupField;
            }
            set {
                this.multiselectionDriverGroupField = value;
                this.RaisePropertyChanged("MultiselectionDriverGroup");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string ProjectId {
            get {
                return this.projectIdField;
            }
            set {
                this.projectIdField = value;
                this.RaisePropertyChanged("ProjectId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string SpecialDimension {
            get {
                return this.specialDimensionField;
            }
            set {
                this.specialDimensionField = value;
                this.RaisePropertyChanged("SpecialDimension");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string UpdateOnChangeDriverGroup {
            get {
                return this.updateOnChangeDriverGroupField;
            }
            set {
                this.updateOnChangeDriverGroupField = value;
                this.RaisePropertyChanged("UpdateOnChangeDriverGroup");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool UseCurrentDimension {
            get {
                return this.useCurrentDimensionField;
            }
            set {
                this.useCurrentDimensionField = value;
                this.RaisePropertyChanged("UseCurrentDimension");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseCurrentDimensionSpecified {
            get {
                return this.useCurrentDimensionFieldSpecified;
            }
            set {
                this.useCurrentDimensionFieldSpecified = value;
                this.RaisePropertyChanged("UseCurrentDimensionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public string ViewId {
            get {
                return this.viewIdField;
            }
            set {
                this.viewIdField = value;
                this.RaisePropertyChanged("ViewId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string ViewName {
            get {
                return this.viewNameField;
            }
            set {
                this.viewNameField = value;
                this.RaisePropertyChanged("ViewName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string ViewOwnerId {
            get {
                return this.viewOwnerIdField;
            }
            set {
                this.viewOwnerIdField = value;
                this.RaisePropertyChanged("ViewOwnerId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string WindowTitle {
            get {
                return this.windowTitleField;
            }
            set {
                this.windowTitleField = value;
                this.RaisePropertyChanged("WindowTitle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool Zoom {
            get {
                return this.zoomField;
            }
            set {
                this.zoomField = value;
                this.RaisePropertyChanged("Zoom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZoomSpecified {
            get {
                return this.zoomFieldSpecified;
            }
            set {
                this.zoomFieldSpecified = value;
                this.RaisePropertyChanged("ZoomSpecified");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearance" +
        "s")]
    public partial class ComponentCoordinates : object, System.ComponentModel.INotifyPropertyChanged {
        
        private double x1Field;
        
        private bool x1FieldSpecified;
        
        private double x2Field;
        
        private bool x2FieldSpecified;
        
        private double y1Field;
        
        private bool y1FieldSpecified;
        
        private double y2Field;
        
        private bool y2FieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public double X1 {
            get {
                return this.x1Field;
            }
            set {
                this.x1Field = value;
                this.RaisePropertyChanged("X1");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool X1Specified {
            get {
                return this.x1FieldSpecified;
            }
            set {
                this.x1FieldSpecified = value;
                this.RaisePropertyChanged("X1Specified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public double X2 {
            get {
                return this.x2Field;
            }
            set {
                this.x2Field = value;
                this.RaisePropertyChanged("X2");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool X2Specified {
            get {
                return this.x2FieldSpecified;
            }
            set {
                this.x2FieldSpecified = value;
                this.RaisePropertyChanged("X2Specified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public double Y1 {
            get {
                return this.y1Field;
            }
            set {
                this.y1Field = value;
                this.RaisePropertyChanged("Y1");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Y1Specified {
            get {
                return this.y1FieldSpecified;
            }
            set {
                this.y1FieldSpecified = value;
                this.RaisePropertyChanged("Y1Specified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public double Y2 {
            get {
                return this.y2Field;
            }
            set {
                this.y2Field = value;
                this.RaisePropertyChanged("Y2");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Y2Specified {
            get {
                return this.y2FieldSpecified;
            }
            set {
                this.y2FieldSpecified = value;
                this.RaisePropertyChanged("Y2Specified");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Reports")]
    public partial class GridPrintSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string[] affectedDriverGroupsField;
        
        private int currentPageField;
        
        private bool currentPageFieldSpecified;
        
        private EExportFormat exportFormatField;
        
        private bool exportFormatFieldSpecified;
        
        private bool flatExportField;
        
        private bool flatExportFieldSpecified;
        
        private bool hideExportContentField;
        
        private bool hideExportContentFieldSpecified;
        
        private bool hideExportFormatField;
        
        private bool hideExportFormatFieldSpecified;
        
        private bool hideFlatExportField;
        
        private bool hideFlatExportFieldSpecified;
        
        private bool includeInReportExtractionField;
        
        private bool includeInReportExtractionFieldSpecified;
        
        private bool printAllDrillDownsField;
        
        private bool printAllDrillDownsFieldSpecified;
        
        private bool printAllRecordsField;
        
        private bool printAllRecordsFieldSpecified;
        
        private bool printBackgroundField;
        
        private bool printBackgroundFieldSpecified;
        
        private bool printCellBordersField;
        
        private bool printCellBordersFieldSpecified;
        
        private bool printCurrentStateField;
        
        private bool printCurrentStateFieldSpecified;
        
        private bool printRowAlterationField;
        
        private bool printRowAlterationFieldSpecified;
        
        private bool showFiltersField;
        
        private bool showFiltersFieldSpecified;
        
        private bool showGridFilterField;
        
        private bool showGridFilterFieldSpecified;
        
        private bool usePageSizeField;
        
        private bool usePageSizeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] AffectedDriverGroups {
            get {
                return this.affectedDriverGroupsField;
            }
            set {
                this.affectedDriverGroupsField = value;
                this.RaisePropertyChanged("AffectedDriverGroups");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int CurrentPage {
            get {
                return this.currentPageField;
            }
            set {
                this.currentPageField = value;
                this.RaisePropertyChanged("CurrentPage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurrentPageSpecified {
            get {
                return this.currentPageFieldSpecified;
            }
            set {
                this.currentPageFieldSpecified = value;
                this.RaisePropertyChanged("CurrentPageSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EExportFormat ExportFormat {
            get {
                return this.exportFormatField;
            }
            set {
                this.exportFormatField = value;
                this.RaisePropertyChanged("ExportFormat");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExportFormatSpecified {
            get {
                return this.exportFormatFieldSpecified;
            }
            set {
                this.exportFormatFieldSpecified = value;
                this.RaisePropertyChanged("ExportFormatSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool FlatExport {
            get {
                return this.flatExportField;
            }
            set {
                this.flatExportField = value;
                this.RaisePropertyChanged("FlatExport");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlatExportSpecified {
            get {
                return this.flatExportFieldSpecified;
            }
            set {
                this.flatExportFieldSpecified = value;
                this.RaisePropertyChanged("FlatExportSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool HideExportContent {
            get {
                return this.hideExportContentField;
            }
            set {
                this.hideExportContentField = value;
                this.RaisePropertyChanged("HideExportContent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideExportContentSpecified {
            get {
                return this.hideExportContentFieldSpecified;
            }
            set {
                this.hideExportContentFieldSpecified = value;
                this.RaisePropertyChanged("HideExportContentSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool HideExportFormat {
            get {
                return this.hideExportFormatField;
            }
            set {
                this.hideExportFormatField = value;
                this.RaisePropertyChanged("HideExportFormat");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideExportFormatSpecified {
            get {
                return this.hideExportFormatFieldSpecified;
            }
            set {
                this.hideExportFormatFieldSpecified = value;
                this.RaisePropertyChanged("HideExportFormatSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool HideFlatExport {
            get {
                return this.hideFlatExportField;
            }
            set {
                this.hideFlatExportField = value;
                this.RaisePropertyChanged("HideFlatExport");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideFlatExportSpecified {
            get {
                return this.hideFlatExportFieldSpecified;
            }
            set {
                this.hideFlatExportFieldSpecified = value;
                this.RaisePropertyChanged("HideFlatExportSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool IncludeInReportExtraction {
            get {
                return this.includeInReportExtractionField;
            }
            set {
                this.includeInReportExtractionField = value;
                this.RaisePropertyChanged("IncludeInReportExtraction");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncludeInReportExtractionSpecified {
            get {
                return this.includeInReportExtractionFieldSpecified;
            }
            set {
                this.includeInReportExtractionFieldSpecified = value;
                this.RaisePropertyChanged("IncludeInReportExtractionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool PrintAllDrillDowns {
            get {
                return this.printAllDrillDownsField;
            }
            set {
                this.printAllDrillDownsField = value;
                this.RaisePropertyChanged("PrintAllDrillDowns");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintAllDrillDownsSpecified {
            get {
                return this.printAllDrillDownsFieldSpecified;
            }
            set {
                this.printAllDrillDownsFieldSpecified = value;
                this.RaisePropertyChanged("PrintAllDrillDownsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool PrintAllRecords {
            get {
                return this.printAllRecordsField;
            }
            set {
                this.printAllRecordsField = value;
                this.RaisePropertyChanged("PrintAllRecords");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintAllRecordsSpecified {
            get {
                return this.printAllRecordsFieldSpecified;
            }
            set {
                this.printAllRecordsFieldSpecified = value;
                this.RaisePropertyChanged("PrintAllRecordsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool PrintBackground {
            get {
                return this.printBackgroundField;
            }
            set {
                this.printBackgroundField = value;
                this.RaisePropertyChanged("PrintBackground");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintBackgroundSpecified {
            get {
                return this.printBackgroundFieldSpecified;
            }
            set {
                this.printBackgroundFieldSpecified = value;
                this.RaisePropertyChanged("PrintBackgroundSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool PrintCellBorders {
            get {
                return this.printCellBordersField;
            }
            set {
                this.printCellBordersField = value;
                this.RaisePropertyChanged("PrintCellBorders");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintCellBordersSpecified {
            get {
                return this.printCellBordersFieldSpecified;
            }
            set {
                this.printCellBordersFieldSpecified = value;
                this.RaisePropertyChanged("PrintCellBordersSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool PrintCurrentState {
            get {
                return this.printCurrentStateField;
            }
            set {
                this.printCurrentStateField = value;
                this.RaisePropertyChanged("PrintCurrentState");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintCurrentStateSpecified {
            get {
                return this.printCurrentStateFieldSpecified;
            }
            set {
                this.printCurrentStateFieldSpecified = value;
                this.RaisePropertyChanged("PrintCurrentStateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool PrintRowAlteration {
            get {
                return this.printRowAlterationField;
            }
            set {
                this.printRowAlterationField = value;
                this.RaisePropertyChanged("PrintRowAlteration");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintRowAlterationSpecified {
            get {
                return this.printRowAlterationFieldSpecified;
            }
            set {
                this.printRowAlterationFieldSpecified = value;
                this.RaisePropertyChanged("PrintRowAlterationSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool ShowFilters {
            get {
                return this.showFiltersField;
            }
            set {
                this.showFiltersField = value;
                this.RaisePropertyChanged("ShowFilters");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowFiltersSpecified {
            get {
                return this.showFiltersFieldSpecified;
            }
            set {
                this.showFiltersFieldSpecified = value;
                this.RaisePropertyChanged("ShowFiltersSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool ShowGridFilter {
            get {
                return this.showGridFilterField;
            }
            set {
                this.showGridFilterField = value;
                this.RaisePropertyChanged("ShowGridFilter");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowGridFilterSpecified {
            get {
                return this.showGridFilterFieldSpecified;
            }
            set {
                this.showGridFilterFieldSpecified = value;
                this.RaisePropertyChanged("ShowGridFilterSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool UsePageSize {
            get {
                return this.usePageSizeField;
            }
            set {
                this.usePageSizeField = value;
                this.RaisePropertyChanged("UsePageSize");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UsePageSizeSpecified {
            get {
                return this.usePageSizeFieldSpecified;
            }
            set {
                this.usePageSizeFieldSpecified = value;
                this.RaisePropertyChanged("UsePageSizeSpecified");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearance" +
        "s")]
    public partial class HeaderButtonsVisibility : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool showChartField;
        
        private bool showChartFieldSpecified;
        
        private bool showConfigurationField;
        
        private bool showConfigurationFieldSpecified;
        
        private bool showFilterOptionsField;
        
        private bool showFilterOptionsFieldSpecified;
        
        private bool showGridField;
        
        private bool showGridFieldSpecified;
        
        private bool showMenuField;
        
        private bool showMenuFieldSpecified;
        
        private bool showRecordGridField;
        
        private bool showRecordGridFieldSpecified;
        
        private bool showScatterField;
        
        private bool showScatterFieldSpecified;
        
        private bool showSortField;
        
        private bool showSortFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool ShowChart {
            get {
                return this.showChartField;
            }
            set {
                this.showChartField = value;
                this.RaisePropertyChanged("ShowChart");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowChartSpecified {
            get {
                return this.showChartFieldSpecified;
            }
            set {
                this.showChartFieldSpecified = value;
                this.RaisePropertyChanged("ShowChartSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool ShowConfiguration {
            get {
                return this.showConfigurationField;
            }
            set {
                this.showConfigurationField = value;
                this.RaisePropertyChanged("ShowConfiguration");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowConfigurationSpecified {
            get {
                return this.showConfigurationFieldSpecified;
            }
            set {
                this.showConfigurationFieldSpecified = value;
                this.RaisePropertyChanged("ShowConfigurationSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool ShowFilterOptions {
            get {
                return this.showFilterOptionsField;
            }
            set {
                this.showFilterOptionsField = value;
                this.RaisePropertyChanged("ShowFilterOptions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowFilterOptionsSpecified {
            get {
                return this.showFilterOptionsFieldSpecified;
            }
            set {
                this.showFilterOptionsFieldSpecified = value;
                this.RaisePropertyChanged("ShowFilterOptionsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool ShowGrid {
            get {
                return this.showGridField;
            }
            set {
                this.showGridField = value;
                this.RaisePropertyChanged("ShowGrid");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowGridSpecified {
            get {
                return this.showGridFieldSpecified;
            }
            set {
                this.showGridFieldSpecified = value;
                this.RaisePropertyChanged("ShowGridSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool ShowMenu {
            get {
                return this.showMenuField;
            }
            set {
                this.showMenuField = value;
                this.RaisePropertyChanged("ShowMenu");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowMenuSpecified {
            get {
                return this.showMenuFieldSpecified;
            }
            set {
                this.showMenuFieldSpecified = value;
                this.RaisePropertyChanged("ShowMenuSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool ShowRecordGrid {
            get {
                return this.showRecordGridField;
            }
            set {
                this.showRecordGridField = value;
                this.RaisePropertyChanged("ShowRecordGrid");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowRecordGridSpecified {
            get {
                return this.showRecordGridFieldSpecified;
            }
            set {
                this.showRecordGridFieldSpecified = value;
                this.RaisePropertyChanged("ShowRecordGridSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool ShowScatter {
            get {
                return this.showScatterField;
            }
            set {
                this.showScatterField = value;
                this.RaisePropertyChanged("ShowScatter");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowScatterSpecified {
            get {
                return this.showScatterFieldSpecified;
            }
            set {
                this.showScatterFieldSpecified = value;
                this.RaisePropertyChanged("ShowScatterSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool ShowSort {
            get {
                return this.showSortField;
            }
            set {
                this.showSortField = value;
                this.RaisePropertyChanged("ShowSort");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowSortSpecified {
            get {
                return this.showSortFieldSpecified;
            }
            set {
                this.showSortFieldSpecified = value;
                this.RaisePropertyChanged("ShowSortSpecified");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    public partial class LegendSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private ELegendDisplayMode legendDisplayModeField;
        
        private bool legendDisplayModeFieldSpecified;
        
        private string legendItemStyleNameField;
        
        private EComponentPosition legendPositionField;
        
        private bool legendPositionFieldSpecified;
        
        private double legendWidthField;
        
        private bool legendWidthFieldSpecified;
        
        private bool useLegendScrollField;
        
        private bool useLegendScrollFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ELegendDisplayMode LegendDisplayMode {
            get {
                return this.legendDisplayModeField;
            }
            set {
                this.legendDisplayModeField = value;
                this.RaisePropertyChanged("LegendDisplayMode");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LegendDisplayModeSpecified {
            get {
                return this.legendDisplayModeFieldSpecified;
            }
            set {
                this.legendDisplayModeFieldSpecified = value;
                this.RaisePropertyChanged("LegendDisplayModeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string LegendItemStyleName {
            get {
                return this.legendItemStyleNameField;
            }
            set {
                this.legendItemStyleNameField = value;
                this.RaisePropertyChanged("LegendItemStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EComponentPosition LegendPosition {
            get {
                return this.legendPositionField;
            }
            set {
                this.legendPositionField = value;
                this.RaisePropertyChanged("LegendPosition");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LegendPositionSpecified {
            get {
                return this.legendPositionFieldSpecified;
            }
            set {
                this.legendPositionFieldSpecified = value;
                this.RaisePropertyChanged("LegendPositionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public double LegendWidth {
            get {
                return this.legendWidthField;
            }
            set {
                this.legendWidthField = value;
                this.RaisePropertyChanged("LegendWidth");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LegendWidthSpecified {
            get {
                return this.legendWidthFieldSpecified;
            }
            set {
                this.legendWidthFieldSpecified = value;
                this.RaisePropertyChanged("LegendWidthSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool UseLegendScroll {
            get {
                return this.useLegendScrollField;
            }
            set {
                this.useLegendScrollField = value;
                this.RaisePropertyChanged("UseLegendScroll");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseLegendScrollSpecified {
            get {
                return this.useLegendScrollFieldSpecified;
            }
            set {
                this.useLegendScrollFieldSpecified = value;
                this.RaisePropertyChanged("UseLegendScrollSpecified");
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
