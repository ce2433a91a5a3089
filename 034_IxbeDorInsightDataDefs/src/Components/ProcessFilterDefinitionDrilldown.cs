/*
 * Drill-down keyed by a process filter definition, whose string Id embeds that definition's Guid
 * after a fixed prefix. The static helpers build such ids, recognise them and parse the Guid back,
 * so the definition can be recovered from the id alone.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Process;
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.DataDefs.Process;
using System.Text.RegularExpressions;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class ProcessFilterDefinitionDrilldown : DrillDownWithFilter
	{
        #region Properties

        [DataMember]
        [Browsable(false)]
        public DocumentReference<IxbeDor.Insight.DataDefs.Process.Process> Process { get; set; }

        [DataMember]
        [Browsable(false)]
        public DocumentReference<ProcessFilterDefinition> ProcessFilterDefinition { get; set; }

        /// <summary>
        /// With no definition set, the id is built from Guid.Empty, so all such drill-downs share
        /// one id.
        /// </summary>
        public override string Id => GetDrilldownId(ProcessFilterDefinition?.Id ?? Guid.Empty);

        #endregion

        #region Static Methods

        public static bool IsProcessFilterDefinitionDrilldown(string drilldownId)
        {
            // Matches the prefix followed by 32 hex digits, ignoring case, with optional dashes
            // and an optional bracket character at each end; doubled braces are escapes inside the
            // interpolated string.
            return Regex.IsMatch(drilldownId, $"^ProcessFilterDefinitionId_[{{|\\(]?[0-9A-F]{{8}}[-]?([0-9A-F]{{4}}[-]?){{3}}[0-9A-F]{{12}}[\\)|}}]?$", RegexOptions.IgnoreCase);
        }

        public static string GetDrilldownId(Guid processFilterDefinitionId)
        {
            return $"ProcessFilterDefinitionId_{processFilterDefinitionId}";
        }

        public static Guid GetProcessFilterDefinitionId(string drilldownId)
        {
            // Takes everything after the prefix length; a string shorter than the prefix makes
            // Substring throw, and a malformed remainder makes the Guid constructor throw
            // FormatException.
            return new Guid(drilldownId.Substring("ProcessFilterDefinitionId_".Length));
        }

        #endregion
    }
}
