/*
 * Scatter chart settings. These are switches for counts, colored cells, the F statistic and
 * cluster analysis, and four statistic overlays, each chosen with StatisticsDisplayType. There is
 * also a percentile value, a significance level and the names of the styles for each drawn
 * element. Every property wraps one private field directly, except PercentileValue, which clamps
 * into 0 to 100. The field initializers give the real starting values, and the DefaultValue
 * attributes only describe them to tools, so the two must match. The constructor also hides
 * labels.
 */
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class ScatterChartAppearance : ChartAppearance
    {
        /// <summary>
        /// Shared by the field initializer and the DefaultValue attribute on SignificanceLevel, so
        /// the two cannot drift apart. It has to be a const to be usable as an attribute argument.
        /// </summary>
        const double DefaultSignificanceLevel = 0.05;

        /// <summary>
        /// Selects how an overlay applies: None, ByCategory or ForAllPoints. The explicit integer
        /// values keep stored numbers stable if members are reordered, and EnumMember keeps each
        /// member in the data contract.
        /// </summary>
        [DataContract]
        public enum StatisticsDisplayType : int
        {
            [EnumMember]
            None = 0,
            /// <summary>
            /// Description gives the label a tool can show for this choice. None carries no
            /// Description.
            /// </summary>
            [EnumMember]
            [Description("By category")]
            ByCategory = 1,
            [EnumMember]
            [Description("For all points")]
            ForAllPoints = 2
        }

        /// <summary>
        /// The booleans start false and the four overlay fields start at None, matching their
        /// DefaultValue attributes.
        /// </summary>
        private bool _showCounts;
        private bool _showColoredCells;
        private StatisticsDisplayType _showMedianLine = StatisticsDisplayType.None;
        private StatisticsDisplayType _showMeanLine = StatisticsDisplayType.None;
        private StatisticsDisplayType _showStandardDeviations = StatisticsDisplayType.None;
        private StatisticsDisplayType _showPercentile = StatisticsDisplayType.None;
        private bool _showFStatistic;
        private bool _showClusterAnalysis;
        /// <summary>
        /// Starts at 50 through direct assignment, so the clamp in the PercentileValue setter is
        /// not involved here.
        /// </summary>
        private double _percentileValue = 50;

        /// <summary>
        /// Style name start values. Each must stay equal to the DefaultValue string on its
        /// property.
        /// </summary>
        private string _cellCountsStyleName = "Cell counts label style";
        private double _significanceLevel = DefaultSignificanceLevel;
        private string _clusterStyleName = "Scatter cluster style";
        private string _selectedClusterStyleName = "Scatter selected cluster style";
        private string _altDotStyleName = "Scatter alt dot style";
        private string _dotStyleName = "Scatter dot style";
        private string _meanLineStyleName = "Scatter mean line style";
        private string _medianLineStyleName = "Scatter median line style";
        private string _notRejectStyleName = "Scatter not reject style";
        private string _rejectStyleName = "Scatter reject style";
        private string _percentileLineStyleName = "Scatter percentile line style";
        private string _standardDeviationStyleName = "Scatter standard deviation style";

        /// <summary>
        /// ShowLabels belongs to the base class. This assignment runs after the base constructor,
        /// so it takes precedence over whatever the base set.
        /// </summary>
        public ScatterChartAppearance()
        {
            ShowLabels = false;
        }

        public override EComponentType ComponentType
        {
            get { return EComponentType.Scatter; }
        }
        
        /// <summary>
        /// DefaultValue(false) matches the field's implicit false start.
        /// </summary>
        [DataMember]
        [Category("Scatter appearance")]
        [DefaultValue(false)]
        [DisplayName("Show colored cells")]
        public bool ShowColoredCells
        {
            set { _showColoredCells = value; }
            get { return _showColoredCells; }
        }

        [Category("Scatter appearance")]
        [DisplayName("Show counts")]
        [DataMember]
        [DefaultValue(false)]
        public bool ShowCounts
        {
            set { _showCounts = value; }
            get { return _showCounts; }
        }

        /// <summary>
        /// The four overlay properties store a StatisticsDisplayType unchanged. An integer cast to
        /// the enum outside 0 to 2 is kept as is.
        /// </summary>
        [DataMember]
        [DefaultValue(StatisticsDisplayType.None)]
        [DisplayName("Show median line")]
        [Category("Scatter appearance")]
        public StatisticsDisplayType ShowMedianLine
        {
            set { _showMedianLine = value; }
            get { return _showMedianLine; }
        }

        [DataMember]
        [DisplayName("Show mean line")]
        [DefaultValue(StatisticsDisplayType.None)]
        [Category("Scatter appearance")]
        public StatisticsDisplayType ShowMeanLine
        {
            set { _showMeanLine = value; }
            get { return _showMeanLine; }
        }

        [DefaultValue(StatisticsDisplayType.None)]
        [DisplayName("Show standard deviations")]
        [Category("Scatter appearance")]
        [DataMember]
        public StatisticsDisplayType ShowStandardDeviations
        {
            set { _showStandardDeviations = value; }
            get { return _showStandardDeviations; }
        }

        [DisplayName("Show percentile")]
        [DefaultValue(StatisticsDisplayType.None)]
        [Category("Scatter appearance")]
        [DataMember]
        public StatisticsDisplayType ShowPercentile
        {
            set { _showPercentile = value; }
            get { return _showPercentile; }
        }

        /// <summary>
        /// DefaultValue is written as 50.0 so that its type is double, matching the property.
        /// </summary>
        [Category("Scatter appearance")]
        [DisplayName("Percentile value")]
        [DefaultValue(50.0)]
        [DataMember]
        public double PercentileValue
        {
            // Out-of-range input is clamped rather than rejected. For example, 120 becomes 100, -5
            // becomes 0 and 37.5 is kept. NaN fails both comparisons and is stored as given.
            set
            {
                if (value > 100)
                    _percentileValue = 100;
                else if (value < 0)
                    _percentileValue = 0;
                else _percentileValue = value;
            }
            get { return _percentileValue; }
        }

        [DefaultValue(false)]
        [Category("Scatter appearance")]
        [DataMember]
        [DisplayName("Show F statistic")]
        public bool ShowFStatistic
        {
            set { _showFStatistic = value; }
            get { return _showFStatistic; }
        }

        [Category("Scatter appearance")]
        [DataMember]
        [DisplayName("Show cluster analysis")]
        [DefaultValue(false)]
        public bool ShowClusterAnalysis
        {
            set { _showClusterAnalysis = value; }
            get { return _showClusterAnalysis; }
        }

        /// <summary>
        /// Unlike the names under Scatter styles, this one has no CustomEditor attribute and sits
        /// in the Scatter appearance category.
        /// </summary>
        [DisplayName("Cell counts style name")]
        [DataMember]
        [DefaultValue("Cell counts label style")]
        [Category("Scatter appearance")]
        public string CellCountsStyleName
        {
            set { _cellCountsStyleName = value; }
            get { return _cellCountsStyleName; }
        }

        /// <summary>
        /// Unlike PercentileValue, this setter has no range check, and any double is stored
        /// unchanged.
        /// </summary>
        [DataMember]
        [DisplayName("Significance level")]
        [Category("Scatter appearance")]
        [DefaultValue(DefaultSignificanceLevel)]
        public double SignificanceLevel
        {
            set { _significanceLevel = value; }
            get { return _significanceLevel; }
        }

        /// <summary>
        /// Every property under Scatter styles asks for the same combo editor, with the arguments
        /// styleTypes and borderStyle.
        /// </summary>
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [DataMember]
        [DisplayName("Cluster style name")]
        [Category("Scatter styles")]
        [DefaultValue("Scatter cluster style")]
        public string ClusterStyleName
        {
            set { _clusterStyleName = value; }
            get { return _clusterStyleName; }
        }

        /// <summary>
        /// A separate name from ClusterStyleName, so the selected cluster can be given its own
        /// style.
        /// </summary>
        [DefaultValue("Scatter selected cluster style")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [Category("Scatter styles")]
        [DisplayName("Selected cluster style name")]
        [DataMember]
        public string SelectedClusterStyleName
        {
            set { _selectedClusterStyleName = value; }
            get { return _selectedClusterStyleName; }
        }

        /// <summary>
        /// A separate name from DotStyleName. Both start on their own default strings.
        /// </summary>
        [DefaultValue("Scatter alt dot style")]
        [DisplayName("Alt dot style name")]
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [Category("Scatter styles")]
        public string AltDotStyleName
        {
            set { _altDotStyleName = value; }
            get { return _altDotStyleName; }
        }

        [Category("Scatter styles")]
        [DataMember]
        [DisplayName("Dot style name")]
        [DefaultValue("Scatter dot style")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        public string DotStyleName
        {
            set { _dotStyleName = value; }
            get { return _dotStyleName; }
        }

        /// <summary>
        /// The default string is the same as ProcessControlAppearance's MeanLineStyleName, so both
        /// charts start on the same named style.
        /// </summary>
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [Category("Scatter styles")]
        [DefaultValue("Scatter mean line style")]
        [DisplayName("Mean line style name")]
        public string MeanLineStyleName
        {
            set { _meanLineStyleName = value; }
            get { return _meanLineStyleName; }
        }

        [DisplayName("Median line style name")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [DefaultValue("Scatter median line style")]
        [DataMember]
        [Category("Scatter styles")]
        public string MedianLineStyleName
        {
            set { _medianLineStyleName = value; }
            get { return _medianLineStyleName; }
        }

        /// <summary>
        /// The not-reject and reject style names are independent strings. Nothing in this class
        /// ties them to SignificanceLevel.
        /// </summary>
        [DefaultValue("Scatter not reject style")]
        [DisplayName("Not reject style name")]
        [DataMember]
        [Category("Scatter styles")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        public string NotRejectStyleName
        {
            set { _notRejectStyleName = value; }
            get { return _notRejectStyleName; }
        }

        [Category("Scatter styles")]
        [DisplayName("Reject style name")]
        [DefaultValue("Scatter reject style")]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [DataMember]
        public string RejectStyleName
        {
            set { _rejectStyleName = value; }
            get { return _rejectStyleName; }
        }

        /// <summary>
        /// Kept separately from ShowPercentile and PercentileValue. This class does not relate
        /// them.
        /// </summary>
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [DataMember]
        [DefaultValue("Scatter percentile line style")]
        [Category("Scatter styles")]
        [DisplayName("Percentile line style name")]
        public string PercentileLineStyleName
        {
            set { _percentileLineStyleName = value; }
            get { return _percentileLineStyleName; }
        }

        /// <summary>
        /// The default string is the same as the standard deviation style in
        /// ProcessControlAppearance.
        /// </summary>
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "borderStyle")]
        [Category("Scatter styles")]
        [DisplayName("Standard deviation style name")]
        [DefaultValue("Scatter standard deviation style")]
        public string StandardDeviationStyleName
        {
            set { _standardDeviationStyleName = value; }
            get { return _standardDeviationStyleName; }
        }
    }
}
