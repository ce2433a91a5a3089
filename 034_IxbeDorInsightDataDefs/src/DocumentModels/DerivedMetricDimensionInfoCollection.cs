using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Dimension infos of a derived metric keyed by operand id.
    /// </summary>
    [Serializable]
    public class DerivedMetricDimensionInfoCollection : KeyedItemCollection<Guid, DerivedMetricDimensionInfo>
    {
        protected override Guid GetKeyForItem(DerivedMetricDimensionInfo item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return item.OperandId;
        }
    }
}
