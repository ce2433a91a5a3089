/*
 * Linear gradient made of the inherited stops plus a start point and an end point given as four
 * serialized coordinates, all zero after the parameterless constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    public class LinearGradientBackground: GradientBackground
    {

        private double _startX;
        private double _endX;
        private double _startY;
        private double _endY;
        public LinearGradientBackground()
        {
        }

        /// <summary>
        /// Takes the coordinates point by point, as startX, startY, endX, endY. This differs from
        /// the StartX, EndX, StartY, EndY order of the fields and properties, so passing them in
        /// property order would swap StartY and EndX. The default styles pass (0.5, 0.0, 0.5, 1.0).
        /// </summary>
        public LinearGradientBackground(List<BackgroundGradientStop> colors, double startX, double startY, double endX, double endY)
            : base(colors)
        {
            _startX = startX;
            _endX = endX;
            _startY = startY;
            _endY = endY;
        }
        
        [DataMember]
        public double StartX
        {
            get { return _startX; }
            set { _startX = value; }
        }

        [DataMember]
        public double EndX
        {
            get { return _endX; }
            set { _endX = value; }
        }

        [DataMember]
        public double StartY
        {
            get { return _startY; }
            set { _startY = value; }
        }

        [DataMember]
        public double EndY
        {
            get { return _endY; }
            set { _endY = value; }
        }
    }
}
