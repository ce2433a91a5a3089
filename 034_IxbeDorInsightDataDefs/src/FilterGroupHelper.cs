/*
 * Builds a FilterGroup from a group name. The name counts as local only when a driver group with
 * exactly that name is flagged IsLocal, and a local group's value has the parent id appended so
 * that each parent gets its own value.
 */
namespace IxbeDor.Insight.DataDefs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IxbeDor.Insight.DataDefs.AuthenticationCore;

    public static class FilterGroupHelper
    {
        public static FilterGroup GetFilterGroup(string affectedGroup, Guid parentId, IEnumerable<IDriverGroup> driverGroups)
        {
            var isLocal = IsLocalFilterGroup(affectedGroup, driverGroups);
            return new FilterGroup(affectedGroup, GetGroupValue(affectedGroup, parentId, isLocal), isLocal);
        }

        public static string GetGroupValue(string affectedGroup, Guid parentId, bool isLocal)
        {
            // Example: a local "Region" with a parent Guid g gives "Region" followed by g in its
            // default hyphenated text form; a non-local group returns the name unchanged.
            return isLocal ? affectedGroup + parentId : affectedGroup;
        }

        public static bool IsLocalFilterGroup(string affectedGroup, IEnumerable<IDriverGroup> driverGroups)
        {
            // A null or empty name is never local, and driverGroups is not read in that case.
            if (string.IsNullOrEmpty(affectedGroup)) return false;

            // Names are compared case-sensitively, and the first match decides; a name absent from
            // driverGroups counts as not local.
            var driverGroup = driverGroups.FirstOrDefault(item => item.Name == affectedGroup);
            return driverGroup != null && driverGroup.IsLocal;
        }
    }
}
