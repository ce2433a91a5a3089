using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A list of dimension ids; looked up by id it gives the id's position, or null when the id
    /// is not in the list.
    /// </summary>
    [Serializable]
    public class DimensionIdCollection : Collection<string>
    {
        public DimensionIdCollection()
        {
        }

        public DimensionIdCollection(IEnumerable<string> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }
            foreach (string id in ids)
            {
                Add(id);
            }
        }

        public int? this[string id]
        {
            get
            {
                int index = IndexOf(id);
                return index < 0 ? (int?)null : index;
            }
        }
    }
}
