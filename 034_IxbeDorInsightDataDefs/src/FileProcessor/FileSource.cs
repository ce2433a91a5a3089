/*
 * Tells whether a file comes from the file system or from a parsed file.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum FileSource
    {
        Filesystem,
        ParsedFile
    }
}
