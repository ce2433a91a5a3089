/*
 * Drill-down tied to a process, whose id is the process Guid after a fixed prefix. The static
 * helpers mirror those of the filter-definition drill-down, building, recognising and parsing that
 * id.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public class SwimlaneGroupDrillDown : DrillDownWithFilter
	{
		#region Properties

		[DataMember]
		[Browsable(false)]
		public DocumentReference<IxbeDor.Insight.DataDefs.Process.Process> Process { get; set; }

		/// <summary>
		/// Without a process, the id falls back to Guid.Empty.
		/// </summary>
		public override string Id => GetDrilldownId(Process?.Id ?? Guid.Empty);

		#endregion

		#region Static Methods

		public static bool IsSwimlaneGroupDrilldown(string drilldownId)
		{
            // The match is anchored at the start, so ids that begin with the filter-definition
            // prefix are not matched.
            return Regex.IsMatch(drilldownId, $"^ProcessId_[{{|\\(]?[0-9A-F]{{8}}[-]?([0-9A-F]{{4}}[-]?){{3}}[0-9A-F]{{12}}[\\)|}}]?$", RegexOptions.IgnoreCase);
		}

		public static string GetDrilldownId(Guid processId)
		{
			return $"ProcessId_{processId}";
		}

		public static Guid GetProcessId(string drilldownId)
		{

			// Parses whatever follows the prefix; a malformed or too short id makes this throw.
			return new Guid(drilldownId.Substring("ProcessId_".Length));
		}

		#endregion
	}
}
