/*
 * Holds a tree of column keys, each node with child nodes and a parent link, searched depth-first
 * for a non-group node by key.
 */
using System.Collections.Generic;

namespace WcfDataService.Code.GridComponentData
{
    class RootColumn
    {
        public List<RootColumn> Value = new List<RootColumn>();
        public RootColumn Parent;
        public bool IsGroup;
        public string Key;
        public RootColumn(string key, bool isGroup, RootColumn parent)
        {
            Key = key;
            IsGroup = isGroup;
            Parent = parent;
        }
        public RootColumn Find(string key)
        {
            // A null or empty key finds nothing.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            // Group nodes never match, even with an equal key; the first match in child order
            // wins.
            if (key == Key && !IsGroup)
                return this;
            foreach (var child in Value)
            {
                var def = child.Find(key);
                if (def != null)
                {
                    return def;
                }
            }
            return null;
        }

    }
}
