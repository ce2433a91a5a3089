/*
 * Holds the settings every dashboard component appearance shares and is the abstract base the
 * concrete appearances derive from. Each XmlInclude and KnownType pair registers one derived
 * appearance, so XmlSerializer and DataContractSerializer can write and read any of them through a
 * member typed as this base; a derived appearance missing from either list is rejected by that
 * serializer. The component's place is stored once in Coordinates, and the X1 to Height properties
 * only forward to it. Reference-typed settings that callers read without checks are kept non-null,
 * either by the setter replacing null or by the getter creating an instance on first read. A new
 * appearance starts with a border, visible, and on the default layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Reports;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Look and behaviour of a dashboard component shared by all kinds of components: title,
    /// border, styles, tooltip, print settings, resizing and what the header shows.
    /// </summary>
    [DataContract]
    [Serializable]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.AreaRangeAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.AreaRangeAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.BoxPlotAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.BoxPlotAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.CategorizedChartAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.CategorizedChartAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ChartAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ChartAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.DoughnutAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.DoughnutAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.DriverAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.DriverAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ExtendedCategorizedChartAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ExtendedCategorizedChartAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.FileUploaderAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.FileUploaderAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.FunnelAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.FunnelAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.GridAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.GridAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.LanguageSelectionAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.LanguageSelectionAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.Map.MapPinAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.Map.MapPinAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ParameterDriverAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ParameterDriverAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PeriodDriverAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PeriodDriverAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PieAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PieAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PieSemiCircleAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PieSemiCircleAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartAreaAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartAreaAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartColumnAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartColumnAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartLineAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartLineAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartScatterAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PolarChartScatterAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ProcessControlAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ProcessControlAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.EntityDriverAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.EntityDriverAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.GlobalFiltersAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.GlobalFiltersAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.LabelAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.LabelAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.MetricGridAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.MetricGridAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ProcessGridAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ProcessGridAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ProcessTrellisAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ProcessTrellisAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PyramidAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.PyramidAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RecordFormAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RecordFormAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RecordGridAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RecordGridAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RecordTimeChartAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RecordTimeChartAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RegressionAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.RegressionAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ReportSubscriptionAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ReportSubscriptionAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ScatterChartAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ScatterChartAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.SearchPanelAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.SearchPanelAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.SparkLineAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.SparkLineAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TimeDriverAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TimeDriverAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TimeWindowAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TimeWindowAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TrafficLightAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TrafficLightAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TreeMapAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TreeMapAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TrellisAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.TrellisAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.UILineAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.UILineAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ViewAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ViewAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ViewHolderAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.ViewHolderAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.WaterfallAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Appearances.WaterfallAppearance))]
    [XmlInclude(typeof(IxbeDor.Insight.DataDefs.Components.Process.SwimlaneChartAppearance))]
    [KnownType(typeof(IxbeDor.Insight.DataDefs.Components.Process.SwimlaneChartAppearance))]
    public abstract class BaseComponentAppearance
    {
        /// <summary>
        /// Kind of component the appearance belongs to.
        /// </summary>
        [XmlIgnore]
        public virtual EComponentType ComponentType
        {
            // This is neither a DataMember nor written by XmlSerializer, so it is never stored and
            // is always computed. The base returns default(EComponentType), the enum's zero value,
            // so a derived appearance that does not override this reports that value.
            get { return default(EComponentType); }
        }

        /// <summary>
        /// The component is shown in its simple form (fewer settings in the editor).
        /// </summary>
        [DataMember]
        public virtual bool IsSimpleMode { get; set; }

        [DataMember]
        public bool AutoDrillDown { get; set; }

        // Starts with a fresh instance, and the setter swaps null for a new one, so X1 through
        // Height can dereference Coordinates without a null check.
        private ComponentCoordinates _coordinates = new ComponentCoordinates();

        /// <summary>
        /// Place of the component on its view.
        /// </summary>
        [DataMember]
        public ComponentCoordinates Coordinates
        {
            get { return _coordinates; }
            set { _coordinates = value ?? new ComponentCoordinates(); }
        }

        /// <summary>
        /// Place the component had before the last resize of its view (set by the resizing code).
        /// </summary>
        [XmlIgnore]
        public ComponentCoordinates PreviousCoordinates { get; set; }

        // X1, Y1, X2, Y2, Width and Height are shortcuts: each reads and writes the matching
        // member of Coordinates, so setting X1 here changes Coordinates.X1 and no other field of
        // this class. XmlIgnore and the lack of DataMember keep them out of both serialized forms,
        // so the position is written only once, under Coordinates.
        [XmlIgnore]
        public double X1
        {
            get { return Coordinates.X1; }
            set { Coordinates.X1 = value; }
        }

        [XmlIgnore]
        public double Y1
        {
            get { return Coordinates.Y1; }
            set { Coordinates.Y1 = value; }
        }

        [XmlIgnore]
        public double X2
        {
            get { return Coordinates.X2; }
            set { Coordinates.X2 = value; }
        }

        [XmlIgnore]
        public double Y2
        {
            get { return Coordinates.Y2; }
            set { Coordinates.Y2 = value; }
        }

        // Width and Height are forwarded the same way; how they relate to the corner values is
        // decided inside ComponentCoordinates, not here.
        [XmlIgnore]
        public double Width
        {
            get { return Coordinates.Width; }
            set { Coordinates.Width = value; }
        }

        [XmlIgnore]
        public double Height
        {
            get { return Coordinates.Height; }
            set { Coordinates.Height = value; }
        }

        [DataMember]
        public string BorderStyleName { get; set; }

        [DataMember]
        public string ComponentStyleName { get; set; }

        [DataMember]
        public string ContextHelpText { get; set; }

        [DataMember]
        public bool HorizontalResizing { get; set; }

        [DataMember]
        public bool IsNegative { get; set; }

        [DataMember]
        public double LoadingPanelTimeout { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public string PaletteStyleName { get; set; }

        [DataMember]
        public bool PivotInDialog { get; set; }

        // Unlike GridPrintSettings below, this has no default and no null guard, so readers must
        // allow for null.
        [DataMember]
        public PrintSettings PrintSettings { get; set; }

        // Also has no default, so it stays null until it is set.
        [DataMember]
        public DimensionFilterValues SelectedValues { get; set; }

        [DataMember]
        public bool ShowAnimation { get; set; }

        // Backed by the protected _showBorder, which a derived appearance can assign directly, for
        // example in its constructor, to change the starting value.
        [DataMember]
        public bool ShowBorder
        {
            get { return _showBorder; }
            set { _showBorder = value; }
        }

        /// <summary>
        /// Components show a border unless told otherwise.
        /// </summary>
        protected bool _showBorder = true;

        [DataMember]
        public bool ShowContextHelp { get; set; }

        [DataMember]
        public bool ShowContextMenu { get; set; }

        [DataMember]
        public bool ShowMarkers { get; set; }

        [DataMember]
        public bool ShowPivotTableHeader { get; set; }

        [DataMember]
        public bool ShowTitle { get; set; }

        [DataMember]
        public bool ShowTooltip { get; set; }

        [DataMember]
        public bool SwitchTypesBySwiping { get; set; }

        [DataMember]
        public string TitleBorderStyleName { get; set; }

        [DataMember]
        public string TitleHtml { get; set; }

        [DataMember]
        public string TitleStyleName { get; set; }

        [DataMember]
        public double TitleWidth { get; set; }

        [DataMember]
        public string TooltipFormatName { get; set; }

        [DataMember]
        public string TooltipStyleName { get; set; }

        [DataMember]
        public string TotalName { get; set; }

        [DataMember]
        public bool UseCustomTitle { get; set; }

        [DataMember]
        public bool UseDefaultTitleStyle { get; set; }

        [DataMember]
        public bool UseSeriesColors { get; set; }

        [DataMember]
        public bool VerticalResizing { get; set; }

        [DataMember]
        public int ZOrder { get; set; }

        [DataMember]
        public bool ZoomByDoubleClick { get; set; }

        // Each appearance gets its own reference object with Guid.Empty and the name Default. The
        // setter builds another such object for null, so assigning null selects the default
        // layout, and appearances never share one default instance.
        private InsightObjectReference<ViewLayout> _viewLayout = new InsightObjectReference<ViewLayout>(Guid.Empty, "Default");

        /// <summary>
        /// The layout this appearance is for; the default layout has the empty id.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public InsightObjectReference<ViewLayout> ViewLayout
        {
            get { return _viewLayout; }
            set { _viewLayout = value ?? new InsightObjectReference<ViewLayout>(Guid.Empty, "Default"); }
        }

        private HeaderButtonsVisibility _headerButtonsVisibility = new HeaderButtonsVisibility();

        /// <summary>
        /// Which buttons the component header shows; never null.
        /// </summary>
        [DataMember]
        public HeaderButtonsVisibility HeaderButtonsVisibility
        {
            // Unlike Coordinates and ViewLayout, the setter keeps a null; the getter then creates
            // an empty instance on the next read and stores it. A serializer reading this property
            // also triggers that creation, so the written form includes one even after null was
            // assigned.
            get { return _headerButtonsVisibility ?? (_headerButtonsVisibility = new HeaderButtonsVisibility()); }
            set { _headerButtonsVisibility = value; }
        }

        // Private, unlike _showBorder, so derived appearances change visibility only through
        // IsVisible.
        private bool _isVisible = true;

        /// <summary>
        /// The component is shown on its view (and printed); true by default.
        /// </summary>
        [DataMember]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        private List<ActionDefinition> _actions = new List<ActionDefinition>();

        /// <summary>
        /// What the component does on its events (click, value change ...); never null.
        /// </summary>
        [DataMember]
        public List<ActionDefinition> Actions
        {
            // Same lazy pattern as HeaderButtonsVisibility: a null assigned here becomes an empty
            // list on the next read, so callers such as GetActionDefinition can enumerate it
            // without a check. The entries themselves may be null, because the list is not
            // filtered when it is set.
            get { return _actions ?? (_actions = new List<ActionDefinition>()); }
            set { _actions = value; }
        }

        private GridPrintSettings _gridPrintSettings = new GridPrintSettings();

        /// <summary>
        /// How the component's grid is printed or exported; never null.
        /// </summary>
        [DataMember]
        public GridPrintSettings GridPrintSettings
        {
            // Lazy as well: after GridPrintSettings is set to null, the next read stores and
            // returns a new default GridPrintSettings.
            get { return _gridPrintSettings ?? (_gridPrintSettings = new GridPrintSettings()); }
            set { _gridPrintSettings = value; }
        }

        /// <summary>
        /// The first action defined for the event, or null.
        /// </summary>
        public ActionDefinition GetActionDefinition(EEventType eventType)
        {
            // Reading Actions creates the list if needed, so this never fails on a null list, and
            // null entries are skipped. List order decides ties: with two actions for the same
            // event type, the one at the lower index is returned and the other is never reached
            // through this method. When nothing matches the result is null, so callers must check
            // it.
            return Actions.FirstOrDefault(action => action != null && action.EventType == eventType);
        }
    }
}
