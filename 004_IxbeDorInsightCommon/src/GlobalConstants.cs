using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Process-wide lists of document categories.
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// Categories the document cache does not keep. Filled at start (load balancing, test
        /// documents); shared by every storage that is given no list of its own.
        /// </summary>
        public static readonly HashSet<string> ExcludeFromCache = new HashSet<string>();

        /// <summary>
        /// Categories whose documents pass without access checks. None does by default.
        /// </summary>
        public static readonly HashSet<string> SkipCheck = new HashSet<string>();

        /// <summary>
        /// Categories kept by the tenant administration, not by a project.
        /// </summary>
        public static readonly HashSet<string> TenantCategories = new HashSet<string> { "Tenant" };

        /// <summary>
        /// The id of the predefined session that holds the expected test results.
        /// </summary>
        public static readonly Guid PredefinedExpectedTestRunSessionId = new Guid("e2b7c4d9-1f6a-4a3e-9b8c-7d5f0a2e6c13");
    }
}
