/*
 * Drill-down for data series whose Id getter returns the constant "DataSeries".
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public class SeriesDrillDown : BaseDrillDown
	{
		#region Properties

		[Browsable(false)]
		public override string Id
		{
			get { return "DataSeries"; }
		}

		#endregion
	}
}
