/*
 * Wraps a DimensionItem for storage schema work. DB name, type, length, key flag and id are read
 * straight from the wrapped item, and IndexField is written back into it. Index name, the
 * clustering flag and the index field names are kept on the container itself.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    public class DimensionItemContainer
    {
        public DimensionItem DimensionItem;

        public DimensionItemContainer(DimensionItem item)
        {
            DimensionItem = item;
        }

        public string IndexName { get; set; }

        public bool ClusterIndex { get; set; }

        public string DBName
        {
            get { return DimensionItem.DBName; }
        }

        public ETypeKind Type
        {
            get { return DimensionItem.Type; }
        }

        public int Length
        {
            get { return DimensionItem.Length; }
        }

        public bool KeyField
        {
            get { return DimensionItem.KeyField; }
        }

        public bool IndexField
        {
            get { return DimensionItem.IndexField; }
            // Setting this writes through to the wrapped item, so anything else holding the same
            // item sees the change.
            set { DimensionItem.IndexField = value; }
        }

        public string Id
        {
            get { return DimensionItem.Id; }
        }

        /// <summary>
        /// Starts empty for each instance; the setter swaps the list reference.
        /// </summary>
        private List<string> _indexFieldNames = new List<string>();

        public List<string> IndexFieldNames
        {
            get { return _indexFieldNames; }
            set { _indexFieldNames = value; }
        }
    }
}
