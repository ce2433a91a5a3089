using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// Sources of a mapping level (the roots, or the sources joined to one source).
    /// </summary>
    [Serializable]
    public class MappingSourceCollection : List<DBMappingSourceBase>
    {
        public MappingSourceCollection()
        {
        }

        public MappingSourceCollection(IEnumerable<DBMappingSourceBase> sources) : base(sources)
        {
        }

        /// <summary>
        /// Finds a source of this level by its alias or name.
        /// </summary>
        public bool TryGetItem(string aliasOrName, out DBMappingSourceBase source)
        {
            source = this.FirstOrDefault(s => s.AliasOrName == aliasOrName);
            return source != null;
        }
    }
}
