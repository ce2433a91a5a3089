using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// Field transformations of a source keyed by field id.
    /// </summary>
    [Serializable]
    public class FieldTransformationCollection : KeyedItemCollection<string, FieldTransformation>
    {
        protected override string GetKeyForItem(FieldTransformation item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return item.FieldId ?? string.Empty;
        }
    }
}
