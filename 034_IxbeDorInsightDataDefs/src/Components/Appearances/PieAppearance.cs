/*
 * Pie chart appearance that inherits every radial chart setting and only reports Pie as its
 * component type.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public class PieAppearance : RadialChartAppearance
    {
        /// <summary>
        /// Gets Component type
        /// </summary>
        public override EComponentType ComponentType
        {
            get { return EComponentType.Pie; }
        }
    }
}
