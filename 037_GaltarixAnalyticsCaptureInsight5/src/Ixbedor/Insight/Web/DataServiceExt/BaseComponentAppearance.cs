namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FileUploaderAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TrellisAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessTrellisAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LanguageSelectionAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ReportSubscriptionAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LogViewerAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TreeMapAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RegressionAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UILineAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SparkLineAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchPanelAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordFormAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MarkerGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AlertMessagesGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AlertsGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeWindowAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GlobalFiltersAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PeriodDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AggregationDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EntityDriverAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViewHolderAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ButtonAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ImageAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LabelAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GaugeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LinearGaugeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DialGaugeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BaseMapAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MapAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MapPinAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViewAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ExtendedCategorizedChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordTimeChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScatterChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RadialChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TrafficLightAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DoughnutAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PieAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CategorizedChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessControlAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PieSemiCircleAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartScatterAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartColumnAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartAreaAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolarChartLineAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParetoAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(HorizontalRangeBarAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StickAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CandleStickAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SplineRangeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RangeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AreaRangeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RangeBarAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BoxPlotAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FunnelAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PyramidAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaterfallAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartWithRangeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BubbleAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricGridAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BaseProcessAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessAgingChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessStepChartAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SwimlaneChartAppearance))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="DataServiceNamespace")]
    public class BaseComponentAppearance : object, System.ComponentModel.INotifyPropertyChanged {
        
        private ActionDefinition[] actionsField;
        
        private bool autoDrillDownField;
        
        private bool autoDrillDownFieldSpecified;
        
        private string borderStyleNameField;
        
        private string componentStyleNameField;
        
        private string contextHelpTextField;
        
        private ComponentCoordinates coordinatesField;
        
        private GridPrintSettings gridPrintSettingsField;
        
        private HeaderButtonsVisibility headerButtonsVisibilityField;
        
        private bool horizontalResizingField;
        
        private bool horizontalResizingFieldSpecified;
        
        private bool isNegativeField;
        
        private bool isNegativeFieldSpecified;
        
        private LegendSettings legendSettingsField;
        
        private double loadingPanelTimeoutField;
        
        private bool loadingPanelTimeoutFieldSpecified;
        
        private int pageSizeField;
        
        private bool pageSizeFieldSpecified;
        
        private string paletteStyleNameField;
        
        private bool pivotInDialogField;
        
        private bool pivotInDialogFieldSpecified;
        
        private PrintSettings printSettingsField;
        
        private DimensionFilterValues selectedValuesField;
        
        private bool showAnimationField;
        
        private bool showAnimationFieldSpecified;
        
        private bool showBorderField;
        
        private bool showBorderFieldSpecified;
        
        private bool showContextHelpField;
        
        private bool showContextHelpFieldSpecified;
        
        private bool showContextMenuField;
        
        private bool showContextMenuFieldSpecified;
        
        private bool showMarkersField;
        
        private bool showMarkersFieldSpecified;
        
        private bool showPivotTableHeaderField;
        
        private bool showPivotTableHeaderFieldSpecified;
        
        private bool showTitleField;
        
        private bool showTitleFieldSpecified;
        
        private bool showTooltipField;
        
        private bool showTooltipFieldSpecified;
        
        private bool switchTypesBySwipingField;
        
        private bool switchTypesBySwipingFieldSpecified;
        
        private string titleBorderStyleNameField;
        
        private string titleHtmlField;
        
        private string titleStyleNameField;
        
        private double titleWidthField;
        
        private bool titleWidthFieldSpecified;
        
        private string tooltipFormatNameField;
        
        private string tooltipStyleNameField;
        
        private string totalNameField;
        
        private bool useCustomTitleField;
        
        private bool useCustomTitleFieldSpecified;
        
        private bool useDefaultTitleStyleField;
        
        private bool useDefaultTitleStyleFieldSpecified;
        
        private bool useSeriesColorsField;
        
        private bool useSeriesColorsFieldSpecified;
        
        private bool verticalResizingField;
        
        private bool verticalResizingFieldSpecified;
        
        private int zOrderField;
        
        private bool zOrderFieldSpecified;
        
        private bool zoomByDoubleClickField;
        
        private bool zoomByDoubleClickFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.App" +
            "earances")]
        public ActionDefinition[] Actions {
            get {
                return this.actionsField;
            }
            set {
                this.actionsField = value;
                this.RaisePropertyChanged("Actions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool AutoDrillDown {
            get {
                return this.autoDrillDownField;
            }
            set {
                this.autoDrillDownField = value;
                this.RaisePropertyChanged("AutoDrillDown");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoDrillDownSpecified {
            get {
                return this.autoDrillDownFieldSpecified;
            }
            set {
                this.autoDrillDownFieldSpecified = value;
                this.RaisePropertyChanged("AutoDrillDownSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string BorderStyleName {
            get {
                return this.borderStyleNameField;
            }
            set {
                this.borderStyleNameField = value;
                this.RaisePropertyChanged("BorderStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string ComponentStyleName {
            get {
                return this.componentStyleNameField;
            }
            set {
                this.componentStyleNameField = value;
                this.RaisePropertyChanged("ComponentStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string ContextHelpText {
            get {
                return this.contextHelpTextField;
            }
            set {
                this.contextHelpTextField = value;
                this.RaisePropertyChanged("ContextHelpText");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public ComponentCoordinates Coordinates {
            get {
                return this.coordinatesField;
            }
            set {
                this.coordinatesField = value;
                this.RaisePropertyChanged("Coordinates");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public GridPrintSettings GridPrintSettings {
            get {
                return this.gridPrintSettingsField;
            }
            set {
                this.gridPrintSettingsField = value;
                this.RaisePropertyChanged("GridPrintSettings");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public HeaderButtonsVisibility HeaderButtonsVisibility {
            get {
                return this.headerButtonsVisibilityField;
            }
            set {
                this.headerButtonsVisibilityField = value;
                this.RaisePropertyChanged("HeaderButtonsVisibility");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool HorizontalResizing {
            get {
                return this.horizontalResizingField;
            }
            set {
                this.horizontalResizingField = value;
                this.RaisePropertyChanged("HorizontalResizing");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HorizontalResizingSpecified {
            get {
                return this.horizontalResizingFieldSpecified;
            }
            set {
                this.horizontalResizingFieldSpecified = value;
                this.RaisePropertyChanged("HorizontalResizingSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool IsNegative {
            get {
                return this.isNegativeField;
            }
            set {
                this.isNegativeField = value;
                this.RaisePropertyChanged("IsNegative");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsNegativeSpecified {
            get {
                return this.isNegativeFieldSpecified;
            }
            set {
                this.isNegativeFieldSpecified = value;
                this.RaisePropertyChanged("IsNegativeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public LegendSettings LegendSettings {
            get {
                return this.legendSettingsField;
            }
            set {
                this.legendSettingsField = value;
                this.RaisePropertyChanged("LegendSettings");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public double LoadingPanelTimeout {
            get {
                return this.loadingPanelTimeoutField;
            }
            set {
                this.loadingPanelTimeoutField = value;
                this.RaisePropertyChanged("LoadingPanelTimeout");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LoadingPanelTimeoutSpecified {
            get {
                return this.loadingPanelTimeoutFieldSpecified;
            }
            set {
                this.loadingPanelTimeoutFieldSpecified = value;
                this.RaisePropertyChanged("LoadingPanelTimeoutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public int PageSize {
            get {
                return this.pageSizeField;
            }
            set {
                this.pageSizeField = value;
                this.RaisePropertyChanged("PageSize");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PageSizeSpecified {
            get {
                return this.pageSizeFieldSpecified;
            }
            set {
                this.pageSizeFieldSpecified = value;
                this.RaisePropertyChanged("PageSizeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string PaletteStyleName {
            get {
                return this.paletteStyleNameField;
            }
            set {
                this.paletteStyleNameField = value;
                this.RaisePropertyChanged("PaletteStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool PivotInDialog {
            get {
                return this.pivotInDialogField;
            }
            set {
                this.pivotInDialogField = value;
                this.RaisePropertyChanged("PivotInDialog");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PivotInDialogSpecified {
            get {
                return this.pivotInDialogFieldSpecified;
            }
            set {
                this.pivotInDialogFieldSpecified = value;
                this.RaisePropertyChanged("PivotInDialogSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public PrintSettings PrintSettings {
            get {
                return this.printSettingsField;
            }
            set {
                this.printSettingsField = value;
                this.RaisePropertyChanged("PrintSettings");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public DimensionFilterValues SelectedValues {
            get {
                return this.selectedValuesField;
            }
            set {
                this.selectedValuesField = value;
                this.RaisePropertyChanged("SelectedValues");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool ShowAnimation {
            get {
                return this.showAnimationField;
            }
            set {
                this.showAnimationField = value;
                this.RaisePropertyChanged("ShowAnimation");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowAnimationSpecified {
            get {
                return this.showAnimationFieldSpecified;
            }
            set {
                this.showAnimationFieldSpecified = value;
                this.RaisePropertyChanged("ShowAnimationSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public bool ShowBorder {
            get {
                return this.showBorderField;
            }
            set {
                this.showBorderField = value;
                this.RaisePropertyChanged("ShowBorder");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowBorderSpecified {
            get {
                return this.showBorderFieldSpecified;
            }
            set {
                this.showBorderFieldSpecified = value;
                this.RaisePropertyChanged("ShowBorderSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public bool ShowContextHelp {
            get {
                return this.showContextHelpField;
            }
            set {
                this.showContextHelpField = value;
                this.RaisePropertyChanged("ShowContextHelp");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowContextHelpSpecified {
            get {
                return this.showContextHelpFieldSpecified;
            }
            set {
                this.showContextHelpFieldSpecified = value;
                this.RaisePropertyChanged("ShowContextHelpSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public bool ShowContextMenu {
            get {
                return this.showContextMenuField;
            }
            set {
                this.showContextMenuField = value;
                this.RaisePropertyChanged("ShowContextMenu");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowContextMenuSpecified {
            get {
                return this.showContextMenuFieldSpecified;
            }
            set {
                this.showContextMenuFieldSpecified = value;
                this.RaisePropertyChanged("ShowContextMenuSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=21)]
        public bool ShowMarkers {
            get {
                return this.showMarkersField;
            }
            set {
                this.showMarkersField = value;
                this.RaisePropertyChanged("ShowMarkers");
            }
        }
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public bool ShowPivotTableHeader {
            get {
                return this.showPivotTableHeaderField;
            }
            set {
                this.showPivotTableHeaderField = value;
                this.RaisePropertyChanged("ShowPivotTableHeader");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowPivotTableHeaderSpecified {
            get {
                return this.showPivotTableHeaderFieldSpecified;
            }
            set {
                this.showPivotTableHeaderFieldSpecified = value;
                this.RaisePropertyChanged("ShowPivotTableHeaderSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=23)]
        public bool ShowTitle {
            get {
                return this.showTitleField;
            }
            set {
                this.showTitleField = value;
                this.RaisePropertyChanged("ShowTitle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowTitleSpecified {
            get {
                return this.showTitleFieldSpecified;
            }
            set {
                this.showTitleFieldSpecified = value;
                this.RaisePropertyChanged("ShowTitleSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=24)]
        public bool ShowTooltip {
            get {
                return this.showTooltipField;
            }
            set {
                this.showTooltipField = value;
                this.RaisePropertyChanged("ShowTooltip");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowTooltipSpecified {
            get {
                return this.showTooltipFieldSpecified;
            }
            set {
                this.showTooltipFieldSpecified = value;
                this.RaisePropertyChanged("ShowTooltipSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=25)]
        public bool SwitchTypesBySwiping {
            get {
                return this.switchTypesBySwipingField;
            }
            set {
                this.switchTypesBySwipingField = value;
                this.RaisePropertyChanged("SwitchTypesBySwiping");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SwitchTypesBySwipingSpecified {
            get {
                return this.switchTypesBySwipingFieldSpecified;
            }
            set {
                this.switchTypesBySwipingFieldSpecified = value;
                this.RaisePropertyChanged("SwitchTypesBySwipingSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=26)]
        public string TitleBorderStyleName {
            get {
                return this.titleBorderStyleNameField;
            }
            set {
                this.titleBorderStyleNameField = value;
                this.RaisePropertyChanged("TitleBorderStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=27)]
        public string TitleHtml {
            get {
                return this.titleHtmlField;
            }
            set {
                this.titleHtmlField = value;
                this.RaisePropertyChanged("TitleHtml");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public string TitleStyleName {
            get {
                return this.titleStyleNameField;
            }
            set {
                this.titleStyleNameField = value;
                this.RaisePropertyChanged("TitleStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=29)]
        public double TitleWidth {
            get {
                return this.titleWidthField;
            }
            set {
                this.titleWidthField = value;
                this.RaisePropertyChanged("TitleWidth");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TitleWidthSpecified {
            get {
                return this.titleWidthFieldSpecified;
            }
            set {
                this.titleWidthFieldSpecified = value;
                this.RaisePropertyChanged("TitleWidthSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=30)]
        public string TooltipFormatName {
            get {
                return this.tooltipFormatNameField;
            }
            set {
                this.tooltipFormatNameField = value;
                this.RaisePropertyChanged("TooltipFormatName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=31)]
        public string TooltipStyleName {
            get {
                return this.tooltipStyleNameField;
            }
            set {
                this.tooltipStyleNameField = value;
                this.RaisePropertyChanged("TooltipStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=32)]
        public string TotalName {
            get {
                return this.totalNameField;
            }
            set {
                this.totalNameField = value;
                this.RaisePropertyChanged("TotalName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=33)]
        public bool UseCustomTitle {
            get {
                return this.useCustomTitleField;
            }
            set {
                this.useCustomTitleField = value;
                this.RaisePropertyChanged("UseCustomTitle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseCustomTitleSpecified {
            get {
                return this.useCustomTitleFieldSpecified;
            }
            set {
                this.useCustomTitleFieldSpecified = value;
                this.RaisePropertyChanged("UseCustomTitleSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=34)]
        public bool UseDefaultTitleStyle {
            get {
                return this.useDefaultTitleStyleField;
            }
            set {
                this.useDefaultTitleStyleField = value;
                this.RaisePropertyChanged("UseDefaultTitleStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseDefaultTitleStyleSpecified {
            get {
                return this.useDefaultTitleStyleFieldSpecified;
            }
            set {
                this.useDefaultTitleStyleFieldSpecified = value;
                this.RaisePropertyChanged("UseDefaultTitleStyleSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=35)]
        public bool UseSeriesColors {
            get {
                return this.useSeriesColorsField;
            }
            set {
                this.useSeriesColorsField = value;
                this.RaisePropertyChanged("UseSeriesColors");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseSeriesColorsSpecified {
            get {
                return this.useSeriesColorsFieldSpecified;
            }
            set {
                this.useSeriesColorsFieldSpecified = value;
                this.RaisePropertyChanged("UseSeriesColorsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=36)]
        public bool VerticalResizing {
            get {
                return this.verticalResizingField;
            }
            set {
                this.verticalResizingField = value;
                this.RaisePropertyChanged("VerticalResizing");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VerticalResizingSpecified {
            get {
                return this.verticalResizingFieldSpecified;
            }
            set {
                this.verticalResizingFieldSpecified = value;
                this.RaisePropertyChanged("VerticalResizingSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=37)]
        public int ZOrder {
            get {
                return this.zOrderField;
            }
            set {
                this.zOrderField = value;
                this.RaisePropertyChanged("ZOrder");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZOrderSpecified {
            get {
                return this.zOrderFieldSpecified;
            }
            set {
                this.zOrderFieldSpecified = value;
                this.RaisePropertyChanged("ZOrderSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=38)]
        public bool ZoomByDoubleClick {
            get {
                return this.zoomByDoubleClickField;
            }
            set {
                this.zoomByDoubleClickField = value;
                this.RaisePropertyChanged("ZoomByDoubleClick");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZoomByDoubleClickSpecified {
            get {
                return this.zoomByDoubleClickFieldSpecified;
            }
            set {
                this.zoomByDoubleClickFieldSpecified = value;
                this.RaisePropertyChanged("ZoomByDoubleClickSpecified");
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
