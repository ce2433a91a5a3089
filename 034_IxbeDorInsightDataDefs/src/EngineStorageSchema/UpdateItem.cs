using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// One change a document save makes to the database or to stored documents: what (table,
    /// column, index, property), which operation, old and new names and values, and the changes
    /// that follow from it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UpdateItem
    {
        private List<UpdateItem> _childItems = new List<UpdateItem>();

        public UpdateItem()
        {
        }

        public UpdateItem(string name, EDatabaseUpdateOperation operation, EDatabaseItem item)
        {
            Name = name;
            Operation = operation;
            Item = item;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string OldName { get; set; }

        [DataMember]
        public EDatabaseUpdateOperation Operation { get; set; }

        [DataMember]
        public EDatabaseItem Item { get; set; }

        /// <summary>
        /// Table of a column or index change; for a property change, the property name.
        /// </summary>
        [DataMember]
        public string TableName { get; set; }

        /// <summary>
        /// Id of the dimension a property change applies to.
        /// </summary>
        [DataMember]
        public string DimensionName { get; set; }

        [DataMember]
        public DbType Type { get; set; }

        [DataMember]
        public int Length { get; set; }

        [DataMember]
        public bool IsClustered { get; set; }

        [DataMember]
        public object NewValue { get; set; }

        [DataMember]
        public object OldValue { get; set; }

        [DataMember]
        public List<UpdateItem> ChildItems
        {
            get { return _childItems; }
            set { _childItems = value ?? new List<UpdateItem>(); }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Operation, Item, Name);
        }
    }
}
