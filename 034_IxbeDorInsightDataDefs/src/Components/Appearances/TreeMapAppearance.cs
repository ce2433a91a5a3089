using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Class to hold appearance-related properties for tree map component.
    /// </summary>
    [DataContract]
    public class TreeMapAppearance : BaseComponentAppearance
    {
        #region Constants

        /// <summary>
        /// Saturation runs from full at FromSaturation down to 0.1 at ToSaturation, so the from
        /// value is the higher one by default.
        /// </summary>
        private const double DefaultFromSaturation = 1d;
        private const double DefaultToSaturation = 0.1d;
        #endregion
        
        /// <summary>
        /// Gets component type
        /// </summary>
        [DisplayName("Component type")]
        public override EComponentType ComponentType
        {
            get { return EComponentType.TreeMap; }
        }

        /// <summary>
        /// The field and the DefaultValue attribute share one constant, so changing
        /// DefaultFromSaturation keeps both in step.
        /// </summary>
        private double _fromSaturation = DefaultFromSaturation;

        [Category("Heat map appearance")]
        [DataMember]
        [DefaultValue(DefaultFromSaturation)]
        [DisplayName("From saturation")]
        public double FromSaturation
        {
            get { return _fromSaturation; }
            set { _fromSaturation = value; }
        }

        /// <summary>
        /// Also bound to a shared constant; if the two constants were swapped, the default colour
        /// ramp would run in the reverse direction.
        /// </summary>
        private double _toSaturation = DefaultToSaturation;

        [DataMember]
        [DefaultValue(DefaultToSaturation)]
        [DisplayName("To saturation")]
        [Category("Heat map appearance")]
        public double ToSaturation
        {
            get { return _toSaturation; }
            set { _toSaturation = value; }
        }

        /// <summary>
        /// This literal is repeated in the DefaultValue attribute below; the two must be edited
        /// together.
        /// </summary>
        private string _groupStyleName = "Tree map group style";
        /// <summary>
        /// Style name for the group. Values available in Style types resource.
        /// </summary>
        [DataMember]
        [DefaultValue("Tree map group style")]
        [DisplayName("Group style name")]
        [Category("Heat map appearance")]
        [CustomEditor(EPropertyGridEditorType.Collection, "styleTypes", "textStyle")]
        public string GroupStyleName
        {
            get
            {
                return _groupStyleName;
            }
            set
            {
                _groupStyleName = value;
            }
        }

        /// <summary>
        /// Kept identical to the DefaultValue attribute text; a mismatch makes the grid show the
        /// default as changed and persist it.
        /// </summary>
        private string _groupBorderStyleName = "Tree map group border style";

        /// <summary>
        /// Border style name for the group. Values available in Style types resource.
        /// </summary>
        [Category("Heat map appearance")]
        [DataMember]
        [DefaultValue("Tree map group border style")]
        [DisplayName("Group border style name")]
        [CustomEditor(EPropertyGridEditorType.Collection, "styleTypes", "borderStyle")]
        public string GroupBorderStyleName
        {
            get
            {
                return _groupBorderStyleName;
            }
            set
            {
                _groupBorderStyleName = value;
            }
        }

        /// <summary>
        /// Same rule as the group style: field initializer and DefaultValue attribute must carry
        /// the same text.
        /// </summary>
        private string _itemStyleName = "Tree map item style";
        /// <summary>
        /// Style name for the groups. Values available in Style types resource.
        /// </summary>
        [DataMember]
        [DefaultValue("Tree map item style")]
        [DisplayName("Item style name")]
        [Category("Heat map appearance")]
        [CustomEditor(EPropertyGridEditorType.Collection, "styleTypes", "textStyle")]
        public string ItemStyleName
        {
            get
            {
                return _itemStyleName;
            }
            set
            {
                _itemStyleName = value;
            }
        }
        
        /// <summary>
        /// Must equal the DefaultValue attribute string below, as with the other style name
        /// defaults.
        /// </summary>
        private string _itemBorderStyleName = "Tree map item border style";

        /// <summary>
        /// Border style name for the groups. Values available in Style types resource.
        /// </summary>
        [DisplayName("Item border style name")]
        [DefaultValue("Tree map item border style")]
        [Category("Heat map appearance")]
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.Collection, "styleTypes", "borderStyle")]
        public string ItemBorderStyleName
        {
            get
            {
                return _itemBorderStyleName;
            }
            set
            {
                _itemBorderStyleName = value;
            }
        }

        /// <summary>
        /// Top is repeated in the DefaultValue attribute; keep both the same.
        /// </summary>
        private EVerticalAlign _verticalAlign = EVerticalAlign.Top;

        /// <summary>
        /// Controls vertical position of the content when displayed inside a node.
        /// </summary>
        [DisplayName("Vertical align")]
        [DataMember]
        [Category("Heat map appearance")]
        [DefaultValue(EVerticalAlign.Top)]
        public EVerticalAlign VerticalAlign
        {
            get
            {
                return _verticalAlign;
            }
            set
            {
                _verticalAlign = value;
            }
        }

        /// <summary>
        /// An empty name means no label format is configured, and the DefaultValue of "" matches
        /// this initial value.
        /// </summary>
        private string _labelFormatName = string.Empty;
        /// <summary>
        /// Configured format to be used for labels while displaying them in tooltip. 
        /// they are used based on about label or disclosure label settings.
        /// If none is specified property details will be displayed.
        /// </summary>
        [DisplayName("Label format name")]
        [Category("Heat map appearance")]
        [CustomEditor(EPropertyGridEditorType.Collection, "tooltipFormats", "LabelFormat")]
        [DataMember]
        [DefaultValue("")]
        public string LabelFormatName
        {
            get { return _labelFormatName; }
            set { _labelFormatName = value; }
        }

    }
}
