/*
 * Keys derived fields by their Name, so a mapping source's derived fields can be looked up by
 * name.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.EventMapper
{
    /// <summary>
    /// Derived fields of a mapping source keyed by name.
    /// </summary>
    [Serializable]
    public class DerivedFieldCollection : KeyedItemCollection<string, DerivedField>
    {
        public DerivedFieldCollection()
        {
        }

        public DerivedFieldCollection(IEnumerable<DerivedField> fields) : base(fields)
        {
        }

        protected override string GetKeyForItem(DerivedField item)
        {
            if (item == null)
            {
                // A null item has no name to key on, so it is rejected.
                throw new ArgumentNullException("item");
            }
            // A null Name is keyed as the empty string, so all unnamed fields share one key.
            return item.Name ?? string.Empty;
        }
    }
}
