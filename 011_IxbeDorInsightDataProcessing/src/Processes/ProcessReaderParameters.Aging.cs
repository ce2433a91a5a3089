using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// The aging chart's settings: the step whose open instances are aged and the age thresholds.
	/// </summary>
	public sealed partial class ProcessReaderParameters
	{
		/// <summary>
		/// The step an aging chart ages; null ages the open instances whatever their step.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int? ActualStepFilter { get; set; }

		/// <summary>
		/// The upper bounds of the age segments, ascending: segment i holds ages below threshold i
		/// (and at or above threshold i - 1); the last segment (index Count) the older ones.
		/// </summary>
		[DataMember]
		public ItemCollection<DateTimeDuration> Thresholds { get; private set; }

		/// <summary>
		/// An aging chart needs one time drill-down (its buckets) and at least one non-empty
		/// threshold.
		/// </summary>
		public bool IsValidAgingChart()
		{
			return this.DrillDowns.Count(item => item.Key.IsTimed) == 1
				&& this.Thresholds.Any()
				&& this.Thresholds.All(item => !item.IsNullOrEmpty());
		}
	}
}
