/*
 * Builds one report document per project process, describing its scheme snapshot, description,
 * ordered steps and property dimensions. The documents are produced lazily by an iterator, so each
 * process is read and converted only when the caller enumerates the result. Any exception raised
 * while filling a process document is caught and stored in that document as an error item. A
 * failing process therefore still yields a partial document, and the remaining processes are still
 * processed.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
	/// <summary>
	/// Represents a documents report category which includes all project processes.
	/// </summary>
	class ProcessesCategory : IReportCategory
	{
		/// <summary>
		/// Название категории.
		/// </summary>
		public string CategoryName
		{
			get { return "Processes"; }
		}

		public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
		{
			// All processes are fetched in one call, but only when enumeration begins, because the
			// method is an iterator.
			Process[] processes = project.Work.GetAllDocuments<Process>();
			foreach (Process process in processes)
			{
				ReportInsightDocument processDocument = ReportInsightDocument.CreateReportDocument(process);
				try
				{
					// The relative snapshot URL carries the session, project and process ids, so
					// the service can render this process's scheme when the report is viewed.
					var snapshotSource = string.Format("/WcfDataService/HtmlDataService.svc/raw/LoadProcessSchemeSnapshot?sessionId={0}&projectId={1}&documentId={2}", session.Id, project.Project.ProjectId, process.Id);
					processDocument.AddSnapshotDocument(snapshotSource);
					processDocument.Add(DocumentsReportGenerator.DescriptionItemName, process.DocumentDescription);
					AddSteps(processDocument, session, project, process);
					DocumentationHelper.AddDimensionItems(processDocument, session, project, process, "Properties");
				}
				catch (System.Exception ex)
				{
					processDocument.AddError(ex);
				}
				// Yielding after the try/catch means a process whose filling failed still appears,
				// with an error item in place of its missing parts.
				yield return processDocument;
			}
		}

		private void AddSteps(ReportInsightDocument document, Session session, ProjectStorageHolder project, Process process)
		{
			// A process without steps gets no Steps node at all.
			if (process.Steps.Any())
			{
				ReportInsightDocument steps = new ReportInsightDocument("Steps", "steps");
				document.Items.Add(steps);
				// Steps are written in ascending Number order, regardless of their stored order.
				foreach (ProcessStep step in process.Steps.OrderBy(state => state.Number))
				{
					ReportInsightDocument stepNode = new ReportInsightDocument(step.TitleOrEvent, "step");
					steps.Items.Add(stepNode);

					// The linked record is written as two attributes, its name and its id.
					if (step.Record != null)
					{
						stepNode.Attributes.Add(new ReportDocumentItem("record", step.Record.Document.Name));
						stepNode.Attributes.Add(new ReportDocumentItem("recordId", step.Record.Document.Id.ToString()));
					}
					if (!string.IsNullOrEmpty(step.FieldId))
					{
						stepNode.Attributes.Add(new ReportDocumentItem("fieldId", step.FieldId));
					}
					if (!string.IsNullOrEmpty(step.FieldValue))
					{
						// The display value is appended only when a raw value exists; for example,
						// value "2" with display "Closed" gives "2 (Closed)".
						string value = step.FieldValue;
						if (!string.IsNullOrEmpty(step.FieldDisplayValue))
						{
							value += string.Format(" ({0})", step.FieldDisplayValue);
						}
						stepNode.Attributes.Add(new ReportDocumentItem("fieldValue", value));
					}
				}
			}
		}
	}
}
