/*
 * Documents an image component. It adds rows describing where the image comes from, based on its
 * control type, then appends the incoming-action rows that every component section ends with.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ImageConverter
    {
        public static void FillImageReportDocument(ReportInsightDocument document, ImageComponent imageComponent, Session session, ProjectStorageHolder project)
        {
            switch (imageComponent.ImageControlType)
            {
                // A URL image shows the address itself.
                case EImageControlType.Url:
                    document.Add("Url", imageComponent.Url);
                    break;

                // A local file is reported only as "Local file"; no path or file name is written.
                case EImageControlType.LocalFile:
                    document.Add("Source", "Local file");
                    break;

                // LoadDocumentOrNull returns null when the record cannot be loaded, which the next
                // line shows as "Undefined". The field id is written either way.
                case EImageControlType.RecordField:
                    RecordDocument recordDocument = DocumentsHelper.LoadDocumentOrNull<RecordDocument>(project.Work, imageComponent.RecordId);
                    document.Add("Record", recordDocument != null ? recordDocument.Name : "Undefined");
                    document.Add("Record field", imageComponent.RecordFieldId);
                    break;
            }

            // Runs for every control type, including values that match no case above and so add no
            // source rows.
            ActionsConverter.FillIncomingActionsReport(document, imageComponent, session, project);
        }
    }
}
