namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordFormAppearance))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class SearchPanelAppearance : BaseComponentAppearance {
        
        private SimpleButtonAppearance clearButtonAppearanceField;
        
        private double fieldWidthField;
        
        private bool fieldWidthFieldSpecified;
        
        private double labelWidthField;
        
        private bool labelWidthFieldSpecified;
        
        private double marginField;
        
        private bool marginFieldSpecified;
        
        private SimpleButtonAppearance noFilterButtonAppearanceField;
        
        private int numberOfColumnsField;
        
        private bool numberOfColumnsFieldSpecified;
        
        private SimpleButtonAppearance setButtonAppearanceField;
        
        private string textStyleNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public SimpleButtonAppearance ClearButtonAppearance {
            get {
                return this.clearButtonAppearanceField;
            }
            set {
                this.clearButtonAppearanceField = value;
                this.RaisePropertyChanged("ClearButtonAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public double FieldWidth {
            get {
                return this.fieldWidthField;
            }
            set {
                this.fieldWidthField = value;
                this.RaisePropertyChanged("FieldWidth");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FieldWidthSpecified {
            get {
                return this.fieldWidthFieldSpecified;
            }
            set {
                this.fieldWidthFieldSpecified = value;
                this.RaisePropertyChanged("FieldWidthSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public double LabelWidth {
            get {
                return this.labelWidthField;
            }
            set {
                this.labelWidthField = value;
                this.RaisePropertyChanged("LabelWidth");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LabelWidthSpecified {
            get {
                return this.labelWidthFieldSpecified;
            }
            set {
                this.labelWidthFieldSpecified = value;
                this.RaisePropertyChanged("LabelWidthSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public double Margin {
            get {
                return this.marginField;
            }
            set {
                this.marginField = value;
                this.RaisePropertyChanged("Margin");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MarginSpecified {
            get {
                return this.marginFieldSpecified;
            }
            set {
                this.marginFieldSpecified = value;
                this.RaisePropertyChanged("MarginSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public SimpleButtonAppearance NoFilterButtonAppearance {
            get {
                return this.noFilterButtonAppearanceField;
            }
            set {
                this.noFilterButtonAppearanceField = value;
                this.RaisePropertyChanged("NoFilterButtonAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int NumberOfColumns {
            get {
                return this.numberOfColumnsField;
            }
            set {
                this.numberOfColumnsField = value;
                this.RaisePropertyChanged("NumberOfColumns");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfColumnsSpecified {
            get {
                return this.numberOfColumnsFieldSpecified;
            }
            set {
                this.numberOfColumnsFieldSpecified = value;
                this.RaisePropertyChanged("NumberOfColumnsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public SimpleButtonAppearance SetButtonAppearance {
            get {
                return this.setButtonAppearanceField;
            }
            set {
                this.setButtonAppearanceField = value;
                this.RaisePropertyChanged("SetButtonAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string TextStyleName {
            get {
                return this.textStyleNameField;
            }
            set {
                this.textStyleNameField = value;
                this.RaisePropertyChanged("TextStyleName");
            }
        }

        public SearchPanelAppearance()
        {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class TimeWindowAppearance : BaseComponentAppearance {
        
        private string dateTimeFormatNameField;
        
        private ETimeWindowDateVisibility dateVisibilityField;
        
        private bool dateVisibilityFieldSpecified;
        
        private string emptyIntervalTextField;
        
        private bool setValueOnLoadField;
        
        private bool setValueOnLoadFieldSpecified;
        
        private string timeWindowImageStyleNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DateTimeFormatName {
            get {
                return this.dateTimeFormatNameField;
            }
            set {
                this.dateTimeFormatNameField = value;
                this.RaisePropertyChanged("DateTimeFormatName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ETimeWindowDateVisibility DateVisibility {
            get {
                return this.dateVisibilityField;
            }
            set {
                this.dateVisibilityField = value;
                this.RaisePropertyChanged("DateVisibility");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateVisibilitySpecified {
            get {
                return this.dateVisibilityFieldSpecified;
            }
            set {
                this.dateVisibilityFieldSpecified = value;
                this.RaisePropertyChanged("DateVisibilitySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string EmptyIntervalText {
            get {
                return this.emptyIntervalTextField;
            }
            set {
                this.emptyIntervalTextField = value;
                this.RaisePropertyChanged("EmptyIntervalText");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool SetValueOnLoad {
            get {
                return this.setValueOnLoadField;
            }
            set {
                this.setValueOnLoadField = value;
                this.RaisePropertyChanged("SetValueOnLoad");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SetValueOnLoadSpecified {
            get {
                return this.setValueOnLoadFieldSpecified;
            }
            set {
                this.setValueOnLoadFieldSpecified = value;
                this.RaisePropertyChanged("SetValueOnLoadSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string TimeWindowImageStyleName {
            get {
                return this.timeWindowImageStyleNameField;
            }
            set {
                this.timeWindowImageStyleNameField = value;
                this.RaisePropertyChanged("TimeWindowImageStyleName");
            }
        }

        public TimeWindowAppearance()
        {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class GlobalFiltersAppearance : BaseComponentAppearance {
        
        private double dimensionColumnField;
        
        private bool dimensionColumnFieldSpecified;
        
        private string fitlerItemStyleNameField;
        
        private double groupColumnField;
        
        private bool groupColumnFieldSpecified;
        
        private double idColumnField;
        
        private bool idColumnFieldSpecified;
        
        private bool userModeField;
        
        private bool userModeFieldSpecified;
        
        private double valueColumnField;
        
        private bool valueColumnFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public double DimensionColumn {
            get {
                return this.dimensionColumnField;
            }
            set {
                this.dimensionColumnField = value;
                this.RaisePropertyChanged("DimensionColumn");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DimensionColumnSpecified {
            get {
                return this.dimensionColumnFieldSpecified;
            }
            set {
                this.dimensionColumnFieldSpecified = value;
                this.RaisePropertyChanged("DimensionColumnSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string FitlerItemStyleName {
            get {
                return this.fitlerItemStyleNameField;
            }
            set {
                this.fitlerItemStyleNameField = value;
                this.RaisePropertyChanged("FitlerItemStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public double GroupColumn {
            get {
                return this.groupColumnField;
            }
            set {
                this.groupColumnField = value;
                this.RaisePropertyChanged("GroupColumn");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupColumnSpecified {
            get {
                return this.groupColumnFieldSpecified;
            }
            set {
                this.groupColumnFieldSpecified = value;
                this.RaisePropertyChanged("GroupColumnSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public double IdColumn {
            get {
                return this.idColumnField;
            }
            set {
                this.idColumnField = value;
                this.RaisePropertyChanged("IdColumn");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdColumnSpecified {
            get {
                return this.idColumnFieldSpecified;
            }
            set {
                this.idColumnFieldSpecified = value;
                this.RaisePropertyChanged("IdColumnSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool UserMode {
            get {
                return this.userModeField;
            }
            set {
                this.userModeField = value;
                this.RaisePropertyChanged("UserMode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserModeSpecified {
            get {
                return this.userModeFieldSpecified;
            }
            set {
                this.userModeFieldSpecified = value;
                this.RaisePropertyChanged("UserModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public double ValueColumn {
            get {
                return this.valueColumnField;
            }
            set {
                this.valueColumnField = value;
                this.RaisePropertyChanged("ValueColumn");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueColumnSpecified {
            get {
                return this.valueColumnFieldSpecified;
            }
            set {
                this.valueColumnFieldSpecified = value;
                this.RaisePropertyChanged("ValueColumnSpecified");
            }
        }

        public GlobalFiltersAppearance()
        {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class MenuAppearance : BaseComponentAppearance {
        
        private EAlignType alignField;
        
        private bool alignFieldSpecified;
        
        private int itemSpacingField;
        
        private bool itemSpacingFieldSpecified;
        
        private EMenuItemSpacing itemSpacingTypeField;
        
        private bool itemSpacingTypeFieldSpecified;
        
        private EMenuExpansionType menuExpansionTypeField;
        
        private bool menuExpansionTypeFieldSpecified;
        
        private MenuStyle[] menuLevelStylesField;
        
        private EMenuStyle menuStyleField;
        
        private bool menuStyleFieldSpecified;
        
        private bool showContainerIndicatorField;
        
        private bool showContainerIndicatorFieldSpecified;
        
        private ETabAnchor tabAnchorField;
        
        private bool tabAnchorFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EAlignType Align {
            get {
                return this.alignField;
            }
            set {
                this.alignField = value;
                this.RaisePropertyChanged("Align");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlignSpecified {
            get {
                return this.alignFieldSpecified;
            }
            set {
                this.alignFieldSpecified = value;
                this.RaisePropertyChanged("AlignSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int ItemSpacing {
            get {
                return this.itemSpacingField;
            }
            set {
                this.itemSpacingField = value;
                this.RaisePropertyChanged("ItemSpacing");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemSpacingSpecified {
            get {
                return this.itemSpacingFieldSpecified;
            }
            set {
                this.itemSpacingFieldSpecified = value;
                this.RaisePropertyChanged("ItemSpacingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EMenuItemSpacing ItemSpacingType {
            get {
                return this.itemSpacingTypeField;
            }
            set {
                this.itemSpacingTypeField = value;
                this.RaisePropertyChanged("ItemSpacingType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemSpacingTypeSpecified {
            get {
                return this.itemSpacingTypeFieldSpecified;
            }
            set {
                this.itemSpacingTypeFieldSpecified = value;
                this.RaisePropertyChanged("ItemSpacingTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public EMenuExpansionType MenuExpansionType {
            get {
                return this.menuExpansionTypeField;
            }
            set {
                this.menuExpansionTypeField = value;
                this.RaisePropertyChanged("MenuExpansionType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MenuExpansionTypeSpecified {
            get {
                return this.menuExpansionTypeFieldSpecified;
            }
            set {
                this.menuExpansionTypeFieldSpecified = value;
                this.RaisePropertyChanged("MenuExpansionTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Component" +
            "s")]
        public MenuStyle[] MenuLevelStyles {
            get {
                return this.menuLevelStylesField;
            }
            set {
                this.menuLevelStylesField = value;
                this.RaisePropertyChanged("MenuLevelStyles");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public EMenuStyle MenuStyle {
            get {
                return this.menuStyleField;
            }
            set {
                this.menuStyleField = value;
                this.RaisePropertyChanged("MenuStyle");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MenuStyleSpecified {
            get {
                return this.menuStyleFieldSpecified;
            }
            set {
                this.menuStyleFieldSpecified = value;
                this.RaisePropertyChanged("MenuStyleSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool ShowContainerIndicator {
            get {
                return this.showContainerIndicatorField;
            }
            set {
                this.showContainerIndicatorField = value;
                this.RaisePropertyChanged("ShowContainerIndicator");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowContainerIndicatorSpecified {
            get {
                return this.showContainerIndicatorFieldSpecified;
            }
            set {
                this.showContainerIndicatorFieldSpecified = value;
                this.RaisePropertyChanged("ShowContainerIndicatorSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public ETabAnchor TabAnchor {
            get {
                return this.tabAnchorField;
            }
            set {
                this.tabAnchorField = value;
                this.RaisePropertyChanged("TabAnchor");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TabAnchorSpecified {
            get {
                return this.tabAnchorFieldSpecified;
            }
            set {
                this.tabAnchorFieldSpecified = value;
                this.RaisePropertyChanged("TabAnchorSpecified");
            }
        }

        public MenuAppearance()
        {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PeriodDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AggregationDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EntityDriverAppearance))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class DriverAppearance : BaseComponentAppearance {
        
        private EDefaultIntervalType defaultIntervalTypeField;
        
        private bool defaultIntervalTypeFieldSpecified;
        
        private string defaultValueUserFilterField;
        
        private EDriverDisplayMode displayModeField;
        
        private bool displayModeFieldSpecified;
        
        private string dropdownTriangleImageStyleNameField;
        
        private SimpleButtonAppearance filterButtonsAppearanceField;
        
        private bool hideNoSelectionField;
        
        private bool hideNoSelectionFieldSpecified;
        
        private bool isSimpleModeField;
        
        private bool isSimpleModeFieldSpecified;
        
        private MenuStyle itemStyleField;
        
        private int itemsWidthField;
        
        private bool itemsWidthFieldSpecified;
        
        private string noSelectionTextField;
        
        private string searchButtonImageStyleNameField;
        
        private string searchPanelStyleNameField;
        
        private bool showGroupButtonsField;
        
        private bool showGroupButtonsFieldSpecified;
        
        private bool showSearchField;
        
        private bool showSearchFieldSpecified;
        
        private bool showSetButtonsField;
        
        private bool showSetButtonsFieldSpecified;
        
        private SimpleModeSettings simpleModeSettingsField;
        
        private bool useCheckOffButtonsField;
        
        private bool useCheckOffButtonsFieldSpecified;
        
        private bool useItemsWidthField;
        
        private bool useItemsWidthFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EDefaultIntervalType DefaultIntervalType {
            get {
                return this.defaultIntervalTypeField;
            }
            set {
                this.defaultIntervalTypeField = value;
                this.RaisePropertyChanged("DefaultIntervalType");
            }
        }
        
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DefaultValueUserFilter {
            get {
                return this.defaultValueUserFilterField;
            }
            set {
                this.defaultValueUserFilterField = value;
                this.RaisePropertyChanged("DefaultValueUserFilter");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EDriverDisplayMode DisplayMode {
            get {
                return this.displayModeField;
            }
            set {
                this.displayModeField = value;
                this.RaisePropertyChanged("DisplayMode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisplayModeSpecified {
            get {
                return this.displayModeFieldSpecified;
            }
            set {
                this.displayModeFieldSpecified = value;
                this.RaisePropertyChanged("DisplayModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DropdownTriangleImageStyleName {
            get {
                return this.dropdownTriangleImageStyleNameField;
            }
            set {
                this.dropdownTriangleImageStyleNameField = value;
                this.RaisePropertyChanged("DropdownTriangleImageStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public SimpleButtonAppearance FilterButtonsAppearance {
            get {
                return this.filterButtonsAppearanceField;
            }
            set {
                this.filterButtonsAppearanceField = value;
                this.RaisePropertyChanged("FilterButtonsAppearance");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool HideNoSelection {
            get {
                return this.hideNoSelectionField;
            }
            set {
                this.hideNoSelectionField = value;
                this.RaisePropertyChanged("HideNoSelection");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideNoSelectionSpecified {
            get {
                return this.hideNoSelectionFieldSpecified;
            }
            set {
                this.hideNoSelectionFieldSpecified = value;
                this.RaisePropertyChanged("HideNoSelectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool IsSimpleMode {
            get {
                return this.isSimpleModeField;
            }
            set {
                this.isSimpleModeField = value;
                this.RaisePropertyChanged("IsSimpleMode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSimpleModeSpecified {
            get {
                return this.isSimpleModeFieldSpecified;
            }
            set {
                this.isSimpleModeFieldSpecified = value;
                this.RaisePropertyChanged("IsSimpleModeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public MenuStyle ItemStyle {
            get {
                return this.itemStyleField;
            }
            set {
                this.itemStyleField = value;
                this.RaisePropertyChanged("ItemStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int ItemsWidth {
            get {
                return this.itemsWidthField;
            }
            set {
                this.itemsWidthField = value;
                this.RaisePropertyChanged("ItemsWidth");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemsWidthSpecified {
            get {
                return this.itemsWidthFieldSpecified;
            }
            set {
                this.itemsWidthFieldSpecified = value;
                this.RaisePropertyChanged("ItemsWidthSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string NoSelectionText {
            get {
                return this.noSelectionTextField;
            }
            set {
                this.noSelectionTextField = value;
                this.RaisePropertyChanged("NoSelectionText");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string SearchButtonImageStyleName {
            get {
                return this.searchButtonImageStyleNameField;
            }
            set {
                this.searchButtonImageStyleNameField = value;
                this.RaisePropertyChanged("SearchButtonImageStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string SearchPanelStyleName {
            get {
                return this.searchPanelStyleNameField;
            }
            set {
                this.searchPanelStyleNameField = value;
                this.RaisePropertyChanged("SearchPanelStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool ShowGroupButtons {
            get {
                return this.showGroupButtonsField;
            }
            set {
                this.showGroupButtonsField = value;
                this.RaisePropertyChanged("ShowGroupButtons");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowGroupButtonsSpecified {
            get {
                return this.showGroupButtonsFieldSpecified;
            }
            set {
                this.showGroupButtonsFieldSpecified = value;
                this.RaisePropertyChanged("ShowGroupButtonsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool ShowSearch {
            get {
                return this.showSearchField;
            }
            set {
                this.showSearchField = value;
                this.RaisePropertyChanged("ShowSearch");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowSearchSpecified {
            get {
                return this.showSearchFieldSpecified;
            }
            set {
                this.showSearchFieldSpecified = value;
                this.RaisePropertyChanged("ShowSearchSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool ShowSetButtons {
            get {
                return this.showSetButtonsField;
            }
            set {
                this.showSetButtonsField = value;
                this.RaisePropertyChanged("ShowSetButtons");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowSetButtonsSpecified {
            get {
                return this.showSetButtonsFieldSpecified;
            }
            set {
                this.showSetButtonsFieldSpecified = value;
                this.RaisePropertyChanged("ShowSetButtonsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public SimpleModeSettings SimpleModeSettings {
            get {
                return this.simpleModeSettingsField;
            }
            set {
                this.simpleModeSettingsField = value;
                this.RaisePropertyChanged("SimpleModeSettings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool UseCheckOffButtons {
            get {
                return this.useCheckOffButtonsField;
            }
            set {
                this.useCheckOffButtonsField = value;
                this.RaisePropertyChanged("UseCheckOffButtons");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseCheckOffButtonsSpecified {
            get {
                return this.useCheckOffButtonsFieldSpecified;
            }
            set {
                this.useCheckOffButtonsFieldSpecified = value;
                this.RaisePropertyChanged("UseCheckOffButtonsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool UseItemsWidth {
            get {
                return this.useItemsWidthField;
            }
            set {
                this.useItemsWidthField = value;
                this.RaisePropertyChanged("UseItemsWidth");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseItemsWidthSpecified {
            get {
                return this.useItemsWidthFieldSpecified;
            }
            set {
                this.useItemsWidthFieldSpecified = value;
                this.RaisePropertyChanged("UseItemsWidthSpecified");
            }
        }

        public DriverAppearance()
        {
        }
    }
}
