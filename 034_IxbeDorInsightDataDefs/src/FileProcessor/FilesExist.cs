namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    /// <summary>
    /// How matches of a file mask satisfy a condition.
    /// </summary>
    public enum FilesExist
    {        
        All, // All the files that complete mask match should exist for the condition to be true
        Any // Any of the files that complete mask match should exist for the condition to be true
    }
}
