/*
 * Base for backgrounds defined by an ordered list of gradient stops, which subclasses pair with
 * their own geometry. The list starts empty, and the constructor that takes stops keeps the
 * caller's list object itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    public abstract class GradientBackground : Background
    {
        private List<BackgroundGradientStop> _gradientStops = new List<BackgroundGradientStop>();
        public GradientBackground()
        {
        }

        public GradientBackground(List<BackgroundGradientStop> gradientStops)
        {
            _gradientStops = gradientStops;
        }

        [DataMember]
        public List<BackgroundGradientStop> GradientStops
        {
            get { return _gradientStops; }
            set { _gradientStops = value; }
        }
    }
}
