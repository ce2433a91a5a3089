/*
 * Identifies a cached external on-demand column source in ExternalResults. Two keys are equal when
 * alias or name, join flag and project id match and their dimension sets hold the same items, in
 * any order. BuildColumnSourceForOnDemandRecord uses it to reuse a source it already built.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DBCore;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
    internal partial class OnDemandQuerySourceMain
    {
        internal sealed class OnDemandColumnSourceKey : IEquatable<OnDemandColumnSourceKey>
        {

            public OnDemandColumnSourceKey(string sourceAliasOrName, ISet<string> dimensions, bool isJoined, Guid projectId)
            {
                SourceAliasOrName = sourceAliasOrName;
                Dimensions = dimensions.ToReadOnlyHashSet();
                IsJoined = isJoined;
                ProjectId = projectId;
            }

            public string SourceAliasOrName { get; }

            public ReadOnlyHashSet<string> Dimensions { get; }

            public bool IsJoined { get; }

            public Guid ProjectId { get; }

            public static OnDemandColumnSourceKey Create(DBMappingSourceBase source, ISet<string> dimensions, bool isJoined, Guid projectId)
            {
                // The key uses AliasOrName, so sources without an alias are told apart by their name.
                return new OnDemandColumnSourceKey(source.AliasOrName, dimensions, isJoined, projectId);
            }
            public bool Equals(OnDemandColumnSourceKey other)
            {
                if (other == null)
                    return false;
                // Dimensions are compared with SetEquals, so {"a","b"} and {"b","a"} are equal.
                return this.SourceAliasOrName == other.SourceAliasOrName && this.IsJoined == other.IsJoined && this.ProjectId == other.ProjectId
                    && this.Dimensions.SetEquals(other.Dimensions);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as OnDemandColumnSourceKey);
            }

            /// <summary>
            /// Dimensions are left out of the hash, so keys that differ only in dimensions share a
            /// hash and Equals tells them apart. A null alias hashes as -1, and the rotations keep
            /// the flag and project bits from lining up with the alias bits.
            /// </summary>
            public override int GetHashCode()
            {
                return (this.SourceAliasOrName?.GetHashCode() ?? -1) ^ Comparers.RotateRight(this.IsJoined.GetHashCode(), 1) ^ Comparers.RotateRight(this.ProjectId.GetHashCode(), 2);
            }
        }
    }


}
