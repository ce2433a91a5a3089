namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Category names under which the storage files documents.
    /// </summary>
    public static class CategoryPaths
    {
        public const string View = "View";
        public const string Folder = "Folder";
    }
}
