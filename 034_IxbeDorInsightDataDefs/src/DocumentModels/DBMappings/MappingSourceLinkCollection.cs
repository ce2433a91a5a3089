using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// Links of one mapping source's fields to the items of the mapped document.
    /// </summary>
    [Serializable]
    public class MappingSourceLinkCollection : List<MappingSourceLink>
    {
        public MappingSourceLinkCollection()
        {
        }

        public MappingSourceLinkCollection(IEnumerable<MappingSourceLink> links) : base(links)
        {
        }

        /// <summary>
        /// The link that fills the given item from a source field, or null; links without a
        /// source field are skipped.
        /// </summary>
        public MappingSourceLink FindActualLinkByTarget(string targetItem)
        {
            return this.FirstOrDefault(link => link.TargetItem == targetItem && !string.IsNullOrEmpty(link.SourceField));
        }
    }
}
