using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// Path to an element of a nested event structure: one index per level, from the root down.
    /// </summary>
    [Serializable]
    public class IndexPath : List<IndexItem>
    {
        public IndexPath()
        {
        }

        public IndexPath(IEnumerable<IndexItem> items) : base(items)
        {
        }
    }
}
