/*
 * Pairs a metric identifier with a percentage value, forming one entry of a regression document's
 * parameter list that is serialized as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Regression
{
	[DataContract]
	public class RegressionParameter
	{
		#region Properties
		private Guid _metricId = Guid.Empty;
		[DataMember]
		public Guid MetricId
		{
			get
			{
				return _metricId;
			}
			set
			{
				_metricId = value;
			}
		}

		/// <summary>
		/// Starts at 100.0; the setter stores any double without a range check.
		/// </summary>
		private double _percentValue = 100.0;
		[DataMember]
		public double PercentValue
		{
			get
			{
				return _percentValue;
			}
			set
			{
				_percentValue = value;
			}
		}

		#endregion
	}
}
