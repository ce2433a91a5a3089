/*
 * Adds a "Translation Table Series" child section for one translation-table series, with a
 * reference to its translation table and the attribute it reads. ComponentConverter calls it once
 * per such series.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class TTSeriesConverter
    {
        public static void FillTTSeriesReport(ReportInsightDocument document, TTSeries ttSeries, Session session, ProjectStorageHolder project)
        {
            var ttSeriesDocument = document.AddChildDocument("Translation Table Series", false);

            TranslationTable translationTable;
            // The boolean result of TryLoadDocument is ignored. The reference row is added whether
            // or not the translation table was found.
            project.Work.TryLoadDocument(ttSeries.TranslationTable, out translationTable);

            ttSeriesDocument.AddReference("Translation Table", translationTable);
            ttSeriesDocument.Add("Translation table attribute", ttSeries.TTAttributeName);
        }
    }
}
