using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
	/// <summary>
	/// Doughnut chart appearance, registered as a known type on RadialChartAppearance.
	/// </summary>
	[DataContract]
	public class DoughnutAppearance : RadialChartAppearance
	{
		/// <summary>
		/// Gets Component type
		/// </summary>
		public override EComponentType ComponentType
		{
			get { return EComponentType.Doughnut; }
		}

		/// <summary>
		/// Size of the hole in percent of the chart; 0 leaves it to the chart's default.
		/// </summary>
		[DataMember]
		public int InnerSize { get; set; }
	}
}
