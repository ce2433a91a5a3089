using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Reading access rights: whether a right allows an action and the key of a right to a
    /// document of a project.
    /// </summary>
    public static class AccessRightsHelper
    {
        /// <summary>
        /// Whether the right gives access; read-only access counts unless allowReadOnly is false
        /// (then only full access does). No right (null) gives no access.
        /// </summary>
        public static bool CheckRight(this ERight? right, bool allowReadOnly = true)
        {
            return right == ERight.All || (allowReadOnly && right == ERight.ReadOnly);
        }

        public static bool CheckRight(this ERight right, bool allowReadOnly = true)
        {
            return CheckRight((ERight?)right, allowReadOnly);
        }

        public static bool IsReadOnly(this ERight? right)
        {
            return right == ERight.ReadOnly;
        }

        /// <summary>
        /// Key of the right to a document (view) of a project, as stored with the role's rights.
        /// </summary>
        public static string GenerateId(string projectId, string documentId)
        {
            return string.Format("{0}_{1}", projectId, documentId);
        }

        /// <summary>
        /// Drops a role's right to a document (view) of a project; nothing happens when it has none.
        /// </summary>
        public static void RemoveObjectRight(this Dictionary<string, int> accessRights, string projectId, string documentId)
        {
            accessRights.Remove(GenerateId(projectId, documentId));
        }
    }
}
