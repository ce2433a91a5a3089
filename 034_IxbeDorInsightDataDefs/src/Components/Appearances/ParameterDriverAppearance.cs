/*
 * Holds the display settings of a parameter driver component: its mode, value range, tick size,
 * snapping flag, and the width and side of its label text. Each setting is a plain field-backed
 * property marked for data-contract serialization and for a property grid. Category and
 * DisplayName group and label each setting, and DefaultValue marks the value the grid treats as
 * unchanged. No setter checks its value or ties it to another.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class ParameterDriverAppearance : BaseComponentAppearance
    {
        private double _maxValue;
        private double _minValue;
        private double _tickSize;
        private bool _isSnapToTick;
        /// <summary>
        /// These initial values match the DefaultValue attributes below, so a new instance shows
        /// every setting as unchanged.
        /// </summary>
        private ParameterDriverMode _mode = ParameterDriverMode.Field;
        private int _textWidth = 70;
        private EComponentPosition _textPosition = EComponentPosition.Right;

        public ParameterDriverAppearance()
        {
            // ComponentStyleName is inherited; only its starting text is chosen here.
            this.ComponentStyleName = "Parameter driver style";
        }

        [DisplayName("Component type")]
        public override EComponentType ComponentType
        {
            // The type is fixed and read-only, and it has no DataMember, so this class does not
            // serialize it.
            get { return EComponentType.ParameterDriver; }
        }

        [Category("Parameter driver appearance")]
        [DisplayName("Mode")]
        [DataMember]
        [DefaultValue (ParameterDriverMode.Field)]
        public ParameterDriverMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }

        [DefaultValue (0.0)]
        [Category("Parameter driver appearance")]
        [DataMember]
        [DisplayName("Max value")]
        public double MaxValue
        {
            get { return _maxValue; }
            // The range is not ordered, so a MaxValue below MinValue is stored as given.
            set { _maxValue = value; }
        }

        [Category("Parameter driver appearance")]
        [DataMember]
        [DisplayName("Min value")]
        [DefaultValue (0.0)]
        public double MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        [DataMember]
        [Category("Parameter driver appearance")]
        [DefaultValue (0.0)]
        [DisplayName("Tick size")]
        public double TickSize
        {
            get { return _tickSize; }
            set
            {
                // Zero or negative sizes are accepted.
                _tickSize = value; ;
            }
        }

        [DisplayName("Text position")]
        [Category("Parameter driver appearance")]
        [DefaultValue (EComponentPosition.Right)]
        [DataMember]
        public EComponentPosition TextPosition
        {
            get
            {
                return _textPosition;
            }
            set
            {
                _textPosition = value;
            }
        }

        [DisplayName("Text width")]
        [DefaultValue (70)]
        [DataMember]
        [Category("Parameter driver appearance")]
        public int TextWidth
        {
            get
            {
                return _textWidth;
            }
            set
            {
                _textWidth = value;
            }
        }

        [Category("Parameter driver appearance")]
        [DefaultValue (false)]
        [DataMember]
        [DisplayName("Is snap to tick")]
        public bool IsSnapToTick
        {
            get
            {
                return _isSnapToTick;
            }
            set
            {
                // Only the flag is stored here; no snapping is applied.
                _isSnapToTick = value;
            }
        }

    }
}
