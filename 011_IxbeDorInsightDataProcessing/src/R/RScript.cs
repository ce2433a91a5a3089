/*
 * Bundles the R code to run with the scripts to run afterwards for cleanup, both exposed as
 * read-only collections fixed at construction.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.R
{
    public sealed class RScript
    {
        public RScript(IEnumerable<String> scripts, IEnumerable<String> cleanUp = null)
        {
            Scripts = scripts.ToReadOnlyList();
            CleanUp = cleanUp.ToReadOnlyList();
        }
        /// <summary>
        /// Wraps one script: a null script is rejected here, and the cleanup list is always empty.
        /// </summary>
        public RScript(String script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }
            Scripts = new[] { script };
            CleanUp = Sequence.EmptyReadOnlyList<String>();
        }
        public IReadOnlyCollection<String> Scripts
        {
            get;
        }

        public IReadOnlyCollection<String> CleanUp
        {
            get;
        }
    }
}
