/*
 * Redeclares Items as get-only, hiding the inherited settable Items of the same name.
 */
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface ITimedDimensionHolder : IDimensionItemsHolder
    {
        DimensionItemCollection Items { get; }
    }
}
