/*
 * File system node kinds, from the root through drives and directories to files.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    public enum ObjectType
    {
        Root,
        DiskDrive,
        Directory,
        File
    }
}
