/*
 * Gives an object a settable nullable long identity; null is allowed.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    public interface IHasIdentity
    {
        long? Identity { get; set; }
    }
}
