/*
 * Presents another dimension holder under a different database name and with its own item
 * collection. Identity, the storage flag and the time dimension are read through to BaseDocument
 * on every access, while DBName, Items and UseClusteredIndex are held here.
 * MpatItem.GetItemsHolderWrapper builds one from a template to expose a filtered subset of that
 * template's items.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public class DimensionItemsHolderWrapper : ITimedDimensionHolder
    {
        private string _dbName;
        /// <summary>
        /// Starts empty and is a separate collection from BaseDocument.Items, so adding to it
        /// leaves the base document's collection unchanged.
        /// </summary>
        private DimensionItemCollection _items = new DimensionItemCollection();
        private IDimensionItemsHolder _baseDocument;
        private bool _useClusteredIndex;

        public IDimensionItemsHolder BaseDocument
        {
            get { return _baseDocument; }
            set { _baseDocument = value; }
        }

        public string DBName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }

        /// <summary>
        /// Reads through to BaseDocument, like the identity members below, so BaseDocument must be
        /// assigned before any of them is read.
        /// </summary>
        public bool StoreDataToDatabase { get { return _baseDocument.StoreDataToDatabase; } }

        public DimensionItemCollection Items
        {
            get { return _items; }
            set { _items = value; }
        }

        #region IIdentifiable Members

        public Guid Id
        {
            get { return _baseDocument.Id; }
            set { throw new NotImplementedException(); }
        }

        public string Name
        {
            get { return _baseDocument.Name; }
            set { throw new NotImplementedException(); }
        }

        public Guid ParentId
        {
            get { return _baseDocument.ParentId; }
            set { throw new NotImplementedException(); }
        }

        public string OwnerId
        {
            get { return _baseDocument.OwnerId; }
            set { throw new NotImplementedException(); }
        }

        public string DocumentDescription
        {
            get { return _baseDocument.DocumentDescription; }
            set { throw new NotImplementedException(); }
        }
        #endregion


        #region ITimedDimensionHolder Members

        public string TimeDimensionId
        {
            get { return _baseDocument.TimeDimensionId; }
        }
        #endregion

        public bool UseClusteredIndex
        {
            get { return _useClusteredIndex; }
            set { _useClusteredIndex = value; }
        }
    }

}
