/*
 * Holds the serializable appearance of a map pin component. It adds pin kind, image, pin width and
 * height, a minimum size and a minimum opacity to the base map appearance. Each value sits in the
 * "Map appearance" category of a property browser. Each value is a plain field-backed property
 * with no checking, so any double, including zero or a negative, is stored as given. ComponentType
 * always reports EComponentType.MapPin.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Web;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class MapPinAppearance: BaseMapAppearance
    {
        /// <summary>
        /// With no Name set on DataMember, each member is serialized under its property name, such
        /// as "PinType".
        /// </summary>
        [DataMember]
        [DisplayName("Pin type")]
        [Category("Map appearance")]
        public EPinType PinType
        {
            get { return _pinType; }
            set { _pinType = value; }
        }

        [DataMember]
        [Category("Map appearance")]
        [DisplayName("Image")]
        [Browsable(false)]
        public string Image
        {
            get { return _image; }
            set { _image = value; }
        }

        [DataMember]
        [Category("Map appearance")]
        [DisplayName("Pin width")]
        public double PinWidth
        {
            get { return _pinWidth; }
            set { _pinWidth = value; }
        }

        [DataMember]
        [Category("Map appearance")]
        [DisplayName("Pin height")]
        public double PinHeight
        {
            get { return _pinHeight; }
            set { _pinHeight = value; }
        }

        [DataMember]
        [Category("Map appearance")]
        [DisplayName("Min image size")]
        public double MinPinSize
        {
            get { return _minPinSize; }
            set { _minPinSize = value; }
        }

        [DataMember]
        [Category("Map appearance")]
        [DisplayName("Min pin opacity")]
        [DefaultValue(0.1)]
        public double MinPinOpacity
        {
            get { return _minPinOpacity; }
            set { _minPinOpacity = value; }
        }

        public override EComponentType ComponentType
        {
            get { return EComponentType.MapPin; }
        }

        /// <summary>
        /// Values new instances start with: a plain pin 24 by 24, minimum size 5 and minimum
        /// opacity 0.1. Other members carry no DefaultValue, so a designer may show them as
        /// changed.
        /// </summary>
        private EPinType _pinType = EPinType.Pin;
        private string _image = string.Empty;
        private double _pinWidth = 24;
        private double _pinHeight = 24;
        private double _minPinSize = 5;
        private double _minPinOpacity = 0.1;


        #region Constructors

        public MapPinAppearance()
        {
            //Do nothing
        }
        #endregion
    }
}
