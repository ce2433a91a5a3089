/*
 * Documents a label component. It writes the label's HTML, with each template component's template
 * text substituted, as an HTML row, then appends the incoming-action rows.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class LabelConverter
    {
        public static void FillLabelReportDocument(ReportInsightDocument document, LabelComponent labelComponent, Session session, ProjectStorageHolder project)
        {
            document.AddHtml("Text", ReplaceComponentTemplateText(labelComponent));
            ActionsConverter.FillIncomingActionsReport(document, labelComponent, session, project);
        }

        /// <summary>
        /// The substitutions run one after another, each applied to the output of the previous one.
        /// Later template components therefore see text already changed by earlier ones. With no
        /// template components, the label's HTML is returned unchanged.
        /// </summary>
        private static string ReplaceComponentTemplateText(this LabelComponent labelComponent)
        {
            string result = labelComponent.Html;

            foreach (var component in labelComponent.TemplateComponents)
            {
                // In the current text, this swaps the template built from the component's label
                // template items for the template built from its label view template.
                result = TextTemplateHelper.ReplaceTemplate(result,
                                                            TextTemplateHelper.GetTemplate(component.GetLabelTemplateItems()),
                                                            TextTemplateHelper.GetTemplate(component.GetLabelViewTemplate()));
            }

            return result;
        }
    }
}
