/*
 * Indentation kind, tabs or spaces, with Tabs as the default 0.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum IndentType
    {
        Tabs,
        Spaces
    }
}
