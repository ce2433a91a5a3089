/*
 * Gradient background made of the inherited stops only; it adds no serialized geometry of its own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    public class RadialGradientBackground : GradientBackground
    {
        public RadialGradientBackground()
        {
        }

        public RadialGradientBackground(List<BackgroundGradientStop> gradientStops)
            : base(gradientStops)
        {
        }
    }
}
