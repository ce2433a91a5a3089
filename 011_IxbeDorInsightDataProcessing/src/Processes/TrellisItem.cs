/*
 * Groups items of type T under one key and its translation; Items starts empty and is filled by
 * callers.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class TrellisItem<T>
    {
        public TrellisItem(object key, object translation)
        {
            Key = key;
            Translation = translation;
        }

        public object Key { get; }
        public object Translation { get; }
        public ICollection<T> Items { get; } = new List<T>();
    }
}
