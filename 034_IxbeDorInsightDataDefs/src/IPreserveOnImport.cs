/*
 * Reports whether the implementing object is preserved on import.
 */
namespace IxbeDor.Insight.DataDefs
{
    public interface IPreserveOnImport
    {
        bool PreserveOnImport { get; }
    }
}
