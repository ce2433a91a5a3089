/*
 * Gives an object a settable parent of the generic type TParent.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    public interface IHasParent<TParent>
    {
        TParent Parent { get; set; }
    }
}
