/*
 * Traffic light appearance, a radial chart that reports TrafficLight as its type. Its constructor
 * turns labels off after the base constructor has run.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
	[DataContract]
	public class TrafficLightAppearance : RadialChartAppearance
	{
        public TrafficLightAppearance()
        {
            ShowLabels = false;
        }

		/// <summary>
		/// Gets Component type
		/// </summary>
		public override EComponentType ComponentType
		{
			get { return EComponentType.TrafficLight; }
		}
	}
}
