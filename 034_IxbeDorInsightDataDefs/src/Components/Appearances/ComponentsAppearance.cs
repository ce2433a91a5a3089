/*
 * Defines serializable appearance settings for several chart and non-chart components, mostly as
 * plain properties with initial values and property-grid attributes. Each concrete appearance
 * overrides ComponentType to report the component kind it configures. The polar appearances swap
 * the inherited Y axis for a YPolarAxis in their constructor and expose it through a hiding
 * property. GridState records how many grid rows are loaded and which drill-down nodes are
 * expanded, and it compares nodes by value along their whole parent chain.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Appearances.Chart;
using IxbeDor.Insight.DataDefs.Components.ExtendedChart;

namespace IxbeDor.Insight.DataDefs.Components.Appearances;

/// <summary>
/// Chart appearance that keeps a ChartView plus a list of Y axes instead of a single axis, and
/// reports ExtendedChart.
/// </summary>
[DataContract]
public class ExtendedCategorizedChartAppearance : ChartAppearance
{
    #region Fields

    /// <summary>
    /// Both fields are created up front, so a constructed instance has no null ChartView or
    /// YAxises. A setter can still store null, and a DataContractSerializer load that lacks these
    /// members leaves them null, because that serializer skips initializers.
    /// </summary>
    private ChartView _chartView = new();
    /// <summary>
    /// The list may hold any YAxis subclass, such as ParetoYAxis. Assigning YAxises replaces the
    /// list reference instead of copying the items.
    /// </summary>
    private List<YAxis> _yAxises = new();

    #endregion

    #region Properties

    [DataMember]
    [DisplayName("Chart view options")]
    [Category("Chart appearance")]
    [Description("Expand this property to configure different chart settings.")]
    public ChartView ChartView
    {
        get => _chartView;
        set => _chartView = value;
    }

    [DataMember]
    [DisplayName("Y axes")]
    [Category("Chart appearance")]
    [Description("Expand this property to configure different settings for the Y-axis.")]
    public List<YAxis> YAxises
    {
        get => _yAxises;
        set => _yAxises = value;
    }

    public override EComponentType ComponentType => EComponentType.ExtendedChart;

    #endregion
}

/// <summary>
/// WaterfallAppearance and the four classes after it add no settings. Each one differs from
/// CategorizedChartAppearance only in the ComponentType it reports.
/// </summary>
[DataContract]
public class WaterfallAppearance : CategorizedChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.Waterfall;

    #endregion
}

[DataContract]
public class AreaRangeAppearance : CategorizedChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.AreaRange;

    #endregion
}

[DataContract]
public class PyramidAppearance : CategorizedChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.Pyramid;

    #endregion
}

[DataContract]
public class FunnelAppearance : CategorizedChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.Funnel;

    #endregion
}

[DataContract]
public class BoxPlotAppearance : CategorizedChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.BoxPlot;

    #endregion
}

[DataContract]
public abstract class BaseDriverAppearance : BaseComponentAppearance
{
    #region Constructors

    protected BaseDriverAppearance()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Sort key for the popup filter panel. It starts at 0, so drivers that were never given an
    /// index share one position, and nothing here breaks such ties.
    /// </summary>
    [DisplayName("Filter panel index")]
    [DataMember]
    [Category("Layout")]
    [Description("Sets the order of filter in popup filter panel.")]
    public int FilterPanelIndex { get; set; }

    #endregion
}

/// <summary>
/// The three fields hold style names with non-empty initial values. No property here carries
/// [DefaultValue], so these initializers are the only defaults.
/// </summary>
[DataContract]
public class FileUploaderAppearance : BaseComponentAppearance
{
    #region Fields

    private string _successStyle = "File uploader success style";
    private string _failedStyle = "File uploader failed style";
    private string _dragOverBorderstyle = "File uploader active border style";

    #endregion

    #region Properties

    public override EComponentType ComponentType => EComponentType.FileUploader;

    /// <summary>
    /// Defines appearance of text during successful file upload
    /// </summary>
    [DataMember]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [DisplayName("Successful load style")]
    [Category("Appearance")]
    [Description("When the file upload is successful through the File Uploader, a confirmation dialog box\u00A0is shown. Use this property to select the style to apply to this dialog box. All styles are created and edited in the Themes and Formats application.")]
    public string StyleNameSuccess
    {
        get => _successStyle;
        set => _successStyle = value;
    }

    /// <summary>
    /// Defines appearance of text during failed file upload
    /// </summary>
    [DataMember]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [DisplayName("Failed upload style")]
    [Category("Appearance")]
    [Description(
        "Select the style for the text\u00A0displayed in the message about file upload failure. You can create and edit styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string StyleNameFailed
    {
        get => _failedStyle;
        set => _failedStyle = value;
    }

    /// <summary>
    /// Defines appearance of borders of file uploader during drag and drop action
    /// </summary>
    [DataMember]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.BorderStyle)]
    [DisplayName("Active border style")]
    [Category("Appearance")]
    [Description(
        "Select the style for the File Uploader borders. All the styles are created and edited in the Themes and Formats application.")]
    public string BorderStyleActive
    {
        get => _dragOverBorderstyle;
        set => _dragOverBorderstyle = value;
    }
    #endregion
}

/// <summary>
/// A new state has LoadedRowsCount 0 and an empty ExpandedIds list, which means nothing is loaded
/// and nothing is expanded.
/// </summary>
[DataContract]
public class GridState
{
    [DataMember]
    public int LoadedRowsCount { get; set; }

    #region Properties

    /// <summary>
    /// A List, not a set, so one node can appear twice. Contains and similar lookups rely on Node's
    /// value equality.
    /// </summary>
    [DataMember]
    public List<Node> ExpandedIds { get; set; } = new();

    #endregion

    #region Object classes

    /// <summary>
    /// Identifies one expanded row by its drill-down id and dimension key, linked to its parent's
    /// node, so equal keys under different parents stay distinct.
    /// </summary>
    [DataContract]
    public class Node
    {
        #region Properties

        [DataMember]
        public string DrillDownId { get; set; }

        [DataMember]
        public string DimensionKey { get; set; }

        [DataMember]
        public Node Parent { get; set; }

        #endregion
        #region Equality members

        /// <summary>
        /// Compares the keys ordinally, then compares the parents with static object.Equals. That
        /// call is true for two nulls and otherwise calls the overridden Equals, so the check walks
        /// both parent chains: ("d1","k",P) equals ("d1","k",Q) only if P equals Q in the same way.
        /// </summary>
        protected bool Equals(Node other)
        {
            return string.Equals(DrillDownId, other.DrillDownId) &&
                string.Equals(DimensionKey, other.DimensionKey) &&
                Equals(Parent, other.Parent);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a class derived from Node
            // never equals a plain Node with the same fields. This keeps equality symmetric.
            if (obj.GetType() != GetType()) return false;

            return Equals((Node)obj);
        }

        /// <summary>
        /// Mixes the parts by multiplying by 397 and applying XOR, with null counted as 0, so a
        /// root node with both keys null hashes to 0. The hash recurses into Parent, so the chain
        /// must be finite and acyclic. All three parts are settable, so a node must not change
        /// while it sits in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DrillDownId != null ? DrillDownId.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (DimensionKey != null ? DimensionKey.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Parent != null ? Parent.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion
    }

    #endregion
}

/// <summary>
/// Registers SeriesLabelSettings with both the data-contract serializer and XmlSerializer, so it
/// round-trips where a LabelSettings is declared.
/// </summary>
[KnownType(typeof(SeriesLabelSettings))]
[DataContract]
[XmlInclude(typeof(SeriesLabelSettings))]
public class LabelSettings
{
    #region Fields

    /// <summary>
    /// Equal to the [DefaultValue] on LabelStyle, and the two must change together. XmlSerializer
    /// omits a member whose value equals its DefaultValue, and a reader would then keep this
    /// initializer instead.
    /// </summary>
    private string _labelStyle = "Point label style";

    #endregion

    #region Properties

    [DataMember]
    [DefaultValue(false)]
    [DisplayName("Show labels")]
    [Description(
        "You can remove labels from your chart and override the default chart behavior for labels. Clear this check box and enable the \"Override chart settings\" property to apply this choice.")]
    public bool ShowLabels { get; set; }

    [DataMember]
    [DisplayName("Label format name")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.NumberFormats)]
    [Description(
        "You can customize the\u00A0label format and make it different from the overall chart settings. Select the format and enable the \"Override chart settings\" property to apply the new format. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string LabelFormatName { get; set; }

    [DataMember]
    [DefaultValue("Point label style")]
    [DisplayName("Label style name")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [Description(
        "You can customize the\u00A0label style and make it different from the overall chart settings. Select the style and enable the \"Override chart settings\" property to apply the new style. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string LabelStyle
    {
        get => _labelStyle;
        set => _labelStyle = value;
    }

    #endregion
}

[DataContract]
public class SeriesLabelSettings : LabelSettings
{
    #region Properties

    /// <summary>
    /// Nothing in this class makes the inherited label properties depend on this flag; the code
    /// that reads the settings has to honour it.
    /// </summary>
    [DataMember]
    [DefaultValue(false)]
    [DisplayName("Override chart settings")]
    [Description(
        "Select this property to apply custom label settings by overriding common default label settings such as: label display mode, show labels, label style name, or label format name.")]
    public bool OverrideChartLabels { get; set; }

    #endregion
}

/// <summary>
/// Each KnownType and XmlInclude pair registers one of the four polar subclasses, so a
/// PolarChartAppearance-typed member can round-trip any of them. A new polar subclass needs its own
/// pair.
/// </summary>
[DataContract]
[KnownType(typeof(PolarChartLineAppearance))]
[XmlInclude(typeof(PolarChartLineAppearance))]
[KnownType(typeof(PolarChartAreaAppearance))]
[XmlInclude(typeof(PolarChartAreaAppearance))]
[KnownType(typeof(PolarChartColumnAppearance))]
[XmlInclude(typeof(PolarChartColumnAppearance))]
[KnownType(typeof(PolarChartScatterAppearance))]
[XmlInclude(typeof(PolarChartScatterAppearance))]
public abstract class PolarChartAppearance : CategorizedChartAppearance
{
    #region Constructors

    /// <summary>
    /// Runs after the base constructor, so XAxis must already be non-null at that point. Replacing
    /// the Y axis with a YPolarAxis is what gives the typed YAxis getter below a value to return.
    /// </summary>
    protected PolarChartAppearance()
    {
        XAxis.LabelRotationAngle = 0;
        YAxis = new YPolarAxis();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Always reads true. The empty setter lets a deserializer assign the member without error and
    /// throws the stored value away.
    /// </summary>
    [DataMember]
    public bool IsPolar
    {
        get => true;
        set {}
    }

    /// <summary>
    /// Hides the base YAxis with a typed view of the same storage. [XmlIgnore] leaves XML output to
    /// the inherited property. The getter uses as, so it returns null whenever base.YAxis holds an
    /// axis that is not a YPolarAxis, for example one assigned through a base-typed reference.
    /// </summary>
    [DataMember]
    [DisplayName("Y axis")]
    [Category("Chart appearance")]
    [XmlIgnore]
    public new YPolarAxis YAxis
    {
        get => base.YAxis as YPolarAxis;
        set => base.YAxis = value;
    }

    #endregion
}

/// <summary>
/// Polar Y axis that adds the choice between polygon and circle grid lines, and it starts with
/// circles.
/// </summary>
public class YPolarAxis : YAxis
{
    #region Constructors

    public YPolarAxis()
    {
        GridLineInterpolation = EGridLineInterpolation.Circle;
    }

    #endregion

    #region Properties

    [DataMember]
    [DisplayName("Line interpolation")]
    [Description("For visual purposes, configure your polar chart to draw grid lines as a polygon with straight lines between categories, or as circles.")]
    public EGridLineInterpolation GridLineInterpolation { get; set; }

    #endregion
}

[DataContract]
public class PolarChartLineAppearance : PolarChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.PolarChartLine;

    #endregion
}

[DataContract]
public class PolarChartAreaAppearance : PolarChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.PolarChartArea;

    #endregion
}

[DataContract]
public class PolarChartColumnAppearance : PolarChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.PolarChartColumn;

    #endregion
}

[DataContract]
public class PolarChartScatterAppearance : PolarChartAppearance
{
    #region Properties

    public override EComponentType ComponentType => EComponentType.PolarChartScatter;

    #endregion
}

/// <summary>
/// The constructor body runs after DoughnutAppearance's constructor, so InnerSize 50 replaces any
/// inner size set there.
/// </summary>
[DataContract]
public class PieSemiCircleAppearance : DoughnutAppearance
{
    #region Constructors

    public PieSemiCircleAppearance()
    {
        InnerSize = 50;
    }

    #endregion

    #region Properties

    public override EComponentType ComponentType => EComponentType.PieSemiCircle;

    #endregion
}

/// <summary>
/// Standalone set of four style names for a button's normal and hover text and borders. It has no
/// ComponentType, and every name starts as null.
/// </summary>
[DataContract]
public class SimpleButtonAppearance
{
    #region Properties

    [DataMember]
    [DisplayName("Text style name")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [Description("Configure the text style. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string TextStyleName { get; set; }

    [DataMember]
    [DisplayName("Text hover style name")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [Description("Configure the appearance of the button text when you hover over it. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string HoverTextStyleName { get; set; }

    [DataMember]
    [DisplayName("Border style name")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.BorderStyle)]
    [Description("Configure the border style around the component. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string BorderStyleName { get; set; }

    [DataMember]
    [DisplayName("Border hover style name")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.BorderStyle)]
    [Description("Configure the border of the button when you hover over it. You can create and modify styles in Studio (if you have the required permission level) or in the Themes and Formats application.")]
    public string HoverBorderStyleName { get; set; }

    #endregion
}

/// <summary>
/// Sizes start at 100 by 70, the default size quoted in TrellisAxis.Resizable. Both axes are
/// created here, so neither one starts null.
/// </summary>
[DataContract]
public class TrellisAppearance : BaseComponentAppearance
{
    #region Fields

    private int _componentWidth = 100;
    private int _componentHeight = 70;
    private TrellisAxis _xAxis = new();
    private TrellisAxis _yAxis = new();

    #endregion

    #region Properties

    public override EComponentType ComponentType => EComponentType.TrellisChart;

    [DataMember]
    [DisplayName("X-axis")]
    [Description("Expand this property to configure settings for the X-axis.")]
    public TrellisAxis XAxis
    {
        get => _xAxis;
        set => _xAxis = value;
    }

    [DataMember]
    [DisplayName("Y-axis")]
    [Description("Expand this property to configure settings for the Y-axis.")]
    public TrellisAxis YAxis
    {
        get => _yAxis;
        set => _yAxis = value;
    }

    [DataMember]
    [DisplayName("Component width")]
    [Description("Set the width of the component in pixels.")]
    public int ComponentWidth
    {
        get => _componentWidth;
        set => _componentWidth = value;
    }

    [DataMember]
    [DisplayName("Component height")]
    [Description("Set the height of the component in pixels.")]
    public int ComponentHeight
    {
        get => _componentHeight;
        set => _componentHeight = value;
    }

    #endregion
}

/// <summary>
/// ItemsNumber starts at 0 and Padding at 3. Nothing here rejects zero or negative values.
/// </summary>
[DataContract]
public class TrellisAxis
{
    #region Fields

    private int _padding = 3;

    #endregion

    #region Properties

    [DataMember]
    [DisplayName("Resizable")]
    [Description("Select the check box to resize the initial size of charts. Default size is 100 x 70.")]
    public bool Resizable { get; set; }

    [DataMember]
    [DisplayName("Items number")]
    [Description("Define the number of charts to display in the row.")]
    public int ItemsNumber { get; set; }

    [DataMember]
    [DisplayName("Padding")]
    [Description("In pixels, define the distance between the charts in the row.")]
    public int Padding
    {
        get => _padding;
        set => _padding = value;
    }

    #endregion
}

/// <summary>
/// Adds viewport syncing, on by default, and reports ProcessTrellisChart instead of the inherited
/// TrellisChart.
/// </summary>
public class ProcessTrellisAppearance : TrellisAppearance
{
    #region Fields

    private bool _syncInnerViewports = true;

    #endregion

    #region Properties

    [DataMember]
    [DisplayName("Sync inner viewports")]
    [Description("A viewport is a rectangular area of screen space wherein each chart is displayed.  Select this check box to sync viewports for the separate inner charts while scrolling/scaling.")]
    public bool SyncInnerViewports
    {
        get => _syncInnerViewports;
        set => _syncInnerViewports = value;
    }

    public override EComponentType ComponentType => EComponentType.ProcessTrellisChart;

    #endregion
}
