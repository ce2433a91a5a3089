/*
 * Repository viewer mode: showing templates or showing batches.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum RepositoryViewerMode
    {
        TemplateViewer,
        BatchViewer
    }
}
