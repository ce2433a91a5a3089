namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricGridAppearance))]
    public class GridAppearance : BaseComponentAppearance {
        
        private bool allowDrilldownField;
        
        private bool allowDrilldownFieldSpecified;
        
        private string cellBorderStyleNameField;
        
        private bool clearSelectionField;
        
        private bool clearSelectionFieldSpecified;
        
        private EDefaultSelection defaultSelectionField;
        
        private bool defaultSelectionFieldSpecified;
        
        private SeriesAppearance dimensionSeriesAppearanceField;
        
        private bool drillDownWithRefreshField;
        
        private bool drillDownWithRefreshFieldSpecified;
        
        private bool drillIntoEmptyDimensionField;
        
        private bool drillIntoEmptyDimensionFieldSpecified;
        
        private bool exportUrlAsTextField;
        
        private bool exportUrlAsTextFieldSpecified;
        
        private bool flexibleField;
        
        private bool flexibleFieldSpecified;
        
        private EGridlines gridLinesField;
        
        private bool gridLinesFieldSpecified;
        
        private GridState gridStateField;
        
        private bool hideExportButtonField;
        
        private bool hideExportButtonFieldSpecified;
        
        private bool hideFilterField;
        
        private bool hideFilterFieldSpecified;
        
        private bool hideTotalAmountField;
        
        private bool hideTotalAmountFieldSpecified;
        
        private bool hideWrapButtonField;
        
        private bool hideWrapButtonFieldSpecified;
        
        private bool isMultipleSelectionField;
        
        private bool isMultipleSelectionFieldSpecified;
        
        private bool isShowTotalColumnsField;
        
        private bool isShowTotalColumnsFieldSpecified;
        
        private bool isSortableField;
        
        private bool isSortableFieldSpecified;
        
        private string linkStyleField;
        
        private string multiselectionOffButtonStyleField;
        
        private string multiselectionOnButtonStyleField;
        
        private string noWrapButtonStyleField;
        
        private ESelection selectionField;
        
        private bool selectionFieldSpecified;
        
        private string selectionStyleField;
        
        private bool showFooterField;
        
        private bool showFooterFieldSpecified;
        
        private bool showHeadersField;
        
        private bool showHeadersFieldSpecified;
        
        private bool showSelectionModeButtonField;
        
        private bool showSelectionModeButtonFieldSpecified;
        
        private bool skipEmptyDimensionField;
        
        private bool skipEmptyDimensionFieldSpecified;
        
        private string totalAmountStyleField;
        
        private string totalAmountTextField;
        
        private string totalAmountValueStyleField;
        
        private string totalCellsStyleNameField;
        
        private bool totalOnTopField;
        
        private bool totalOnTopFieldSpecified;
        
        private string wrapButtonStyleField;
        
        private string footerStyleNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool AllowDrilldown {
            get {
                return this.allowDrilldownField;
            }
            set {
                this.allowDrilldownField = value;
                this.RaisePropertyChanged("AllowDrilldown");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowDrilldownSpecified {
            get {
                return this.allowDrilldownFieldSpecified;
            }
            set {
                this.allowDrilldownFieldSpecified = value;
                this.RaisePropertyChanged("AllowDrilldownSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string CellBorderStyleName {
            get {
                return this.cellBorderStyleNameField;
            }
            set {
                this.cellBorderStyleNameField = value;
                this.RaisePropertyChanged("CellBorderStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool ClearSelection {
            get {
                return this.clearSelectionField;
            }
            set {
                this.clearSelectionField = value;
                this.RaisePropertyChanged("ClearSelection");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClearSelectionSpecified {
            get {
                return this.clearSelectionFieldSpecified;
            }
            set {
                this.clearSelectionFieldSpecified = value;
                this.RaisePropertyChanged("ClearSelectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public EDefaultSelection DefaultSelection {
            get {
                return this.defaultSelectionField;
            }
            set {
                this.defaultSelectionField = value;
                this.RaisePropertyChanged("DefaultSelection");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultSelectionSpecified {
            get {
                return this.defaultSelectionFieldSpecified;
            }
            set {
                this.defaultSelectionFieldSpecified = value;
                this.RaisePropertyChanged("DefaultSelectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public SeriesAppearance DimensionSeriesAppearance {
            get {
                return this.dimensionSeriesAppearanceField;
            }
            set {
                this.dimensionSeriesAppearanceField = value;
                this.RaisePropertyChanged("DimensionSeriesAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool DrillDownWithRefresh {
            get {
                return this.drillDownWithRefreshField;
            }
            set {
                this.drillDownWithRefreshField = value;
                this.RaisePropertyChanged("DrillDownWithRefresh");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DrillDownWithRefreshSpecified {
            get {
                return this.drillDownWithRefreshFieldSpecified;
            }
            set {
                this.drillDownWithRefreshFieldSpecified = value;
                this.RaisePropertyChanged("DrillDownWithRefreshSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool DrillIntoEmptyDimension {
            get {
                return this.drillIntoEmptyDimensionField;
            }
            set {
                this.drillIntoEmptyDimensionField = value;
                this.RaisePropertyChanged("DrillIntoEmptyDimension");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DrillIntoEmptyDimensionSpecified {
            get {
                return this.drillIntoEmptyDimensionFieldSpecified;
            }
            set {
                this.drillIntoEmptyDimensionFieldSpecified = value;
                this.RaisePropertyChanged("DrillIntoEmptyDimensionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool ExportUrlAsText {
            get {
                return this.exportUrlAsTextField;
            }
            set {
                this.exportUrlAsTextField = value;
                this.RaisePropertyChanged("ExportUrlAsText");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExportUrlAsTextSpecified {
            get {
                return this.exportUrlAsTextFieldSpecified;
            }
            set {
                this.exportUrlAsTextFieldSpecified = value;
                this.RaisePropertyChanged("ExportUrlAsTextSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool Flexible {
            get {
                return this.flexibleField;
            }
            set {
                this.flexibleField = value;
                this.RaisePropertyChanged("Flexible");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlexibleSpecified {
            get {
                return this.flexibleFieldSpecified;
            }
            set {
                this.flexibleFieldSpecified = value;
                this.RaisePropertyChanged("FlexibleSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public EGridlines GridLines {
            get {
                return this.gridLinesField;
            }
            set {
                this.gridLinesField = value;
                this.RaisePropertyChanged("GridLines");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GridLinesSpecified {
            get {
                return this.gridLinesFieldSpecified;
            }
            set {
                this.gridLinesFieldSpecified = value;
                this.RaisePropertyChanged("GridLinesSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public GridState GridState {
            get {
                return this.gridStateField;
            }
            set {
                this.gridStateField = value;
                this.RaisePropertyChanged("GridState");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool HideExportButton {
            get {
                return this.hideExportButtonField;
            }
            set {
                this.hideExportButtonField = value;
                this.RaisePropertyChanged("HideExportButton");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideExportButtonSpecified {
            get {
                return this.hideExportButtonFieldSpecified;
            }
            set {
                this.hideExportButtonFieldSpecified = value;
                this.RaisePropertyChanged("HideExportButtonSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool HideFilter {
            get {
                return this.hideFilterField;
            }
            set {
                this.hideFilterField = value;
                this.RaisePropertyChanged("HideFilter");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideFilterSpecified {
            get {
                return this.hideFilterFieldSpecified;
            }
            set {
                this.hideFilterFieldSpecified = value;
                this.RaisePropertyChanged("HideFilterSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool HideTotalAmount {
            get {
                return this.hideTotalAmountField;
            }
            set {
                this.hideTotalAmountField = value;
                this.RaisePropertyChanged("HideTotalAmount");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideTotalAmountSpecified {
            get {
                return this.hideTotalAmountFieldSpecified;
            }
            set {
                this.hideTotalAmountFieldSpecified = value;
                this.RaisePropertyChanged("HideTotalAmountSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool HideWrapButton {
            get {
                return this.hideWrapButtonField;
            }
            set {
                this.hideWrapButtonField = value;
                this.RaisePropertyChanged("HideWrapButton");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideWrapButtonSpecified {
            get {
                return this.hideWrapButtonFieldSpecified;
            }
            set {
                this.hideWrapButtonFieldSpecified = value;
                this.RaisePropertyChanged("HideWrapButtonSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool IsMultipleSelection {
            get {
                return this.isMultipleSelectionField;
            }
            set {
                this.isMultipleSelectionField = value;
                this.RaisePropertyChanged("IsMultipleSelection");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMultipleSelectionSpecified {
            get {
                return this.isMultipleSelectionFieldSpecified;
            }
            set {
                this.isMultipleSelectionFieldSpecified = value;
                this.RaisePropertyChanged("IsMultipleSelectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool IsShowTotalColumns {
            get {
                return this.isShowTotalColumnsField;
            }
            set {
                this.isShowTotalColumnsField = value;
                this.RaisePropertyChanged("IsShowTotalColumns");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowTotalColumnsSpecified {
            get {
                return this.isShowTotalColumnsFieldSpecified;
            }
            set {
                this.isShowTotalColumnsFieldSpecified = value;
                this.RaisePropertyChanged("IsShowTotalColumnsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string LinkStyle {
            get {
                return this.linkStyleField;
            }
            set {
                this.linkStyleField = value;
                this.RaisePropertyChanged("LinkStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string MultiselectionOffButtonStyle {
            get {
                return this.multiselectionOffButtonStyleField;
            }
            set {
                this.multiselectionOffButtonStyleField = value;
                this.RaisePropertyChanged("MultiselectionOffButtonStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public string MultiselectionOnButtonStyle {
            get {
                return this.multiselectionOnButtonStyleField;
            }
            set {
                this.multiselectionOnButtonStyleField = value;
                this.RaisePropertyChanged("MultiselectionOnButtonStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public string NoWrapButtonStyle {
            get {
                return this.noWrapButtonStyleField;
            }
            set {
                this.noWrapButtonStyleField = value;
                this.RaisePropertyChanged("NoWrapButtonStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public ESelection Selection {
            get {
                return this.selectionField;
            }
            set {
                this.selectionField = value;
                this.RaisePropertyChanged("Selection");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SelectionSpecified {
            get {
                return this.selectionFieldSpecified;
            }
            set {
                this.selectionFieldSpecified = value;
                this.RaisePropertyChanged("SelectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=23)]
        public string SelectionStyle {
            get {
                return this.selectionStyleField;
            }
            set {
                this.selectionStyleField = value;
                this.RaisePropertyChanged("SelectionStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=24)]
        public bool ShowFooter {
            get {
                return this.showFooterField;
            }
            set {
                this.showFooterField = value;
                this.RaisePropertyChanged("ShowFooter");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowFooterSpecified {
            get {
                return this.showFooterFieldSpecified;
            }
            set {
                this.showFooterFieldSpecified = value;
                this.RaisePropertyChanged("ShowFooterSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=25)]
        public bool ShowHeaders {
            get {
                return this.showHeadersField;
            }
            set {
                this.showHeadersField = value;
                this.RaisePropertyChanged("ShowHeaders");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowHeadersSpecified {
            get {
                return this.showHeadersFieldSpecified;
            }
            set {
                this.showHeadersFieldSpecified = value;
                this.RaisePropertyChanged("ShowHeadersSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=26)]
        public bool ShowSelectionModeButton {
            get {
                return this.showSelectionModeButtonField;
            }
            set {
                this.showSelectionModeButtonField = value;
                this.RaisePropertyChanged("ShowSelectionModeButton");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowSelectionModeButtonSpecified {
            get {
                return this.showSelectionModeButtonFieldSpecified;
            }
            set {
                this.showSelectionModeButtonFieldSpecified = value;
                this.RaisePropertyChanged("ShowSelectionModeButtonSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=27)]
        public bool SkipEmptyDimension {
            get {
                return this.skipEmptyDimensionField;
            }
            set {
                this.skipEmptyDimensionField = value;
                this.RaisePropertyChanged("SkipEmptyDimension");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SkipEmptyDimensionSpecified {
            get {
                return this.skipEmptyDimensionFieldSpecified;
            }
            set {
                this.skipEmptyDimensionFieldSpecified = value;
                this.RaisePropertyChanged("SkipEmptyDimensionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public string TotalAmountStyle {
            get {
                return this.totalAmountStyleField;
            }
            set {
                this.totalAmountStyleField = value;
                this.RaisePropertyChanged("TotalAmountStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=29)]
        public string TotalAmountText {
            get {
                return this.totalAmountTextField;
            }
            set {
                this.totalAmountTextField = value;
                this.RaisePropertyChanged("TotalAmountText");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=30)]
        public string TotalAmountValueStyle {
            get {
                return this.totalAmountValueStyleField;
            }
            set {
                this.totalAmountValueStyleField = value;
                this.RaisePropertyChanged("TotalAmountValueStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=31)]
        public string TotalCellsStyleName {
            get {
                return this.totalCellsStyleNameField;
            }
            set {
                this.totalCellsStyleNameField = value;
                this.RaisePropertyChanged("TotalCellsStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=32)]
        public bool TotalOnTop {
            get {
                return this.totalOnTopField;
            }
            set {
                this.totalOnTopField = value;
                this.RaisePropertyChanged("TotalOnTop");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalOnTopSpecified {
            get {
                return this.totalOnTopFieldSpecified;
            }
            set {
                this.totalOnTopFieldSpecified = value;
                this.RaisePropertyChanged("TotalOnTopSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=33)]
        public string WrapButtonStyle {
            get {
                return this.wrapButtonStyleField;
            }
            set {
                this.wrapButtonStyleField = value;
                this.RaisePropertyChanged("WrapButtonStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=34)]
        public string footerStyleName {
            get {
                return this.footerStyleNameField;
            }
            set {
                this.footerStyleNameField = value;
                this.RaisePropertyChanged("footerStyleName");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances" +
        "")]
    public class ProcessGridAppearance : GridAppearance {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances" +
        "")]
    public class RecordGridAppearance : GridAppearance {
        
        private EEditMode editModeField;
        
        private bool editModeFieldSpecified;
        
        private int expandLevelByDefaultField;
        
        private bool expandLevelByDefaultFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EEditMode EditMode {
            get {
                return this.editModeField;
            }
            set {
                this.editModeField = value;
                this.RaisePropertyChanged("EditMode");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EditModeSpecified {
            get {
                return this.editModeFieldSpecified;
            }
            set {
                this.editModeFieldSpecified = value;
                this.RaisePropertyChanged("EditModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int ExpandLevelByDefault {
            get {
                return this.expandLevelByDefaultField;
            }
            set {
                this.expandLevelByDefaultField = value;
                this.RaisePropertyChanged("ExpandLevelByDefault");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpandLevelByDefaultSpecified {
            get {
                return this.expandLevelByDefaultFieldSpecified;
            }
            set {
                this.expandLevelByDefaultFieldSpecified = value;
                this.RaisePropertyChanged("ExpandLevelByDefaultSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearances" +
        "")]
    public class MetricGridAppearance : GridAppearance {
        
        private bool columnForEachDimensionField;
        
        private bool columnForEachDimensionFieldSpecified;
        
        private bool hideSubtotalsField;
        
        private bool hideSubtotalsFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool ColumnForEachDimension {
            get {
                return this.columnForEachDimensionField;
            }
            set {
                this.columnForEachDimensionField = value;
                this.RaisePropertyChanged("ColumnForEachDimension");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnForEachDimensionSpecified {
            get {
                return this.columnForEachDimensionFieldSpecified;
            }
            set {
                this.columnForEachDimensionFieldSpecified = value;
                this.RaisePropertyChanged("ColumnForEachDimensionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool HideSubtotals {
            get {
                return this.hideSubtotalsField;
            }
            set {
                this.hideSubtotalsField = value;
                this.RaisePropertyChanged("HideSubtotals");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideSubtotalsSpecified {
            get {
                return this.hideSubtotalsFieldSpecified;
            }
            set {
                this.hideSubtotalsFieldSpecified = value;
                this.RaisePropertyChanged("HideSubtotalsSpecified");
            }
        }
    }
}
