using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Look and behaviour of a dashboard component shared by all kinds of components: title,
    /// border, styles, tooltip, print settings, resizing and what the header shows.
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class BaseComponentAppearance
    {
        /// <summary>
        /// Kind of component the appearance belongs to.
        /// </summary>
        [XmlIgnore]
        public virtual EComponentType ComponentType
        {
            get { return default(EComponentType); }
        }

        /// <summary>
        /// The component is shown in its simple form (fewer settings in the editor).
        /// </summary>
        [DataMember]
        public virtual bool IsSimpleMode { get; set; }

        [DataMember]
        public bool AutoDrillDown { get; set; }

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

        [DataMember]
        public PrintSettings PrintSettings { get; set; }

        [DataMember]
        public DimensionFilterValues SelectedValues { get; set; }

        [DataMember]
        public bool ShowAnimation { get; set; }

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
            get { return _headerButtonsVisibility ?? (_headerButtonsVisibility = new HeaderButtonsVisibility()); }
            set { _headerButtonsVisibility = value; }
        }
    }
}
