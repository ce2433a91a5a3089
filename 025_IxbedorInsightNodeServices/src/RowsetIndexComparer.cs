/*
 * Orders IndexInfo<int> entries by Value and breaks ties by Range, through one shared instance.
 */
namespace Ixbedor.Insight.Node.Services {
    using System.Collections.Generic;

    internal sealed class RowsetIndexComparer : IComparer<IndexInfo<int>> {
        static RowsetIndexComparer() {
            Instance = new RowsetIndexComparer();
        }

        public static IComparer<IndexInfo<int>> Instance { get; private set; }

        private RowsetIndexComparer() { }

        /// <summary>
        /// Range decides only when Value compares equal.
        /// </summary>
        public int Compare(IndexInfo<int> x, IndexInfo<int> y) {
            int value = x.Value.CompareTo(y.Value);
            return value != 0 ? value : x.Range.CompareTo(y.Range);
        }
    }
}
