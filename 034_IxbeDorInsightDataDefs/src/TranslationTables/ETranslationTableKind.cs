/*
 * Two translation table kinds: Dynamic is 0 and Static is 1.
 */
namespace IxbeDor.Insight.DataDefs.TranslationTables
{
    public enum ETranslationTableKind
    {
        Dynamic,
        Static,
    }
}
