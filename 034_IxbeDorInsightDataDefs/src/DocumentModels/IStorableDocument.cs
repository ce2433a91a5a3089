/*
 * A document that carries settable storage settings.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IStorableDocument
    {
        DocumentStorageSettings StorageSettings { get; set; }
    }
}
