/*
 * Holds the data-contract fields of a border or line style. Each property is backed by a private
 * field and has no checks on set, so any color text, thickness or radius is stored as given. In
 * JSON, Color goes through JsonColorConverter.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    /// <summary>
    /// Style of a border or line: its color, thickness, kind and corner radius.
    /// </summary>
    [DataContract]
    [JsonIncludeType]
    public class BorderStyle : BaseStyle
    {
        private string _color;
        private double _thickness;
        /// <summary>
        /// Either constructor leaves a new style Solid; only the BorderType setter changes it.
        /// </summary>
        private EBorderType _borderType = EBorderType.Solid;
        private double _radius;

        public BorderStyle()
        {
        }

        /// <summary>
        /// Sets only the name, color and thickness, so Radius stays 0 and BorderType stays Solid.
        /// </summary>
        public BorderStyle(string name, string color, double thickness)
            : base(name)
        {
            _color = color;
            _thickness = thickness;
        }

        [DataMember]
        [JsonConverter(typeof(JsonColorConverter))]
        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }

        [DataMember]
        public double Thickness
        {
            get { return _thickness; }
            set { _thickness = value; }
        }

        [DataMember]
        public EBorderType BorderType
        {
            get { return _borderType; }
            set { _borderType = value; }
        }

        [DataMember]
        public double Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }
    }
}
