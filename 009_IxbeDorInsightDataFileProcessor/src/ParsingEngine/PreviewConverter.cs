/*
 * Returns the preview template the manager already holds in its Preview property and does no
 * conversion itself.
 */
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public class PreviewConverter
    {
        public static PreviewTemplateDS ConvertToDS(PreviewManager manager)
        {
            return manager.Preview;
        }
    }
}
