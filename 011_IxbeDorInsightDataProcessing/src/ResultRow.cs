/*
 * Serializable row that pairs its drill-down keys with its result cells and carries an IsFake
 * flag. The constructor turns each optional sequence into an ItemCollection through
 * AsItemCollection. The parameterless constructor passes nulls and false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[DebuggerDisplay("DrillDowns = {DrillDowns.Count}, Values = {Values.Count}{IsFake ? \", IsFake = true\" : \"\", nq}")]
	public sealed class ResultRow
	{
		public ResultRow() : this(null, null, false)
		{
		}

		public ResultRow
			( IEnumerable<ResultDrillDown>       drilldowns = null,
				IEnumerable<ResultCell>            values = null,
				bool                               fake = false)
		{
			DrillDowns = drilldowns.AsItemCollection();
			Values = values.AsItemCollection();
			IsFake = fake;
		}

		[DataMember]
		public ItemCollection<ResultDrillDown>       DrillDowns { get; private set; }
		
		[DataMember]
		public ItemCollection<ResultCell>            Values     { get; private set; }

		/// <summary>
		/// The flag is written to the data contract only when it is true.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public bool                                  IsFake     { get; private set; }
	}
}
