using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Rectangle a component (or a process step) takes on its canvas: top-left corner X1/Y1,
    /// bottom-right corner X2/Y2.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ComponentCoordinates
    {
        public ComponentCoordinates()
        {
        }

        public ComponentCoordinates(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public ComponentCoordinates(ComponentCoordinates source)
            : this(source.X1, source.Y1, source.X2, source.Y2)
        {
        }

        [DataMember, XmlAttribute]
        public double X1 { get; set; }

        [DataMember, XmlAttribute]
        public double Y1 { get; set; }

        [DataMember, XmlAttribute]
        public double X2 { get; set; }

        [DataMember, XmlAttribute]
        public double Y2 { get; set; }

        /// <summary>
        /// Setting it moves the right edge.
        /// </summary>
        [XmlIgnore]
        public double Width
        {
            get { return X2 - X1; }
            set { X2 = X1 + value; }
        }

        /// <summary>
        /// Setting it moves the bottom edge.
        /// </summary>
        [XmlIgnore]
        public double Height
        {
            get { return Y2 - Y1; }
            set { Y2 = Y1 + value; }
        }
    }
}
