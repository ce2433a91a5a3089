using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
	/// <summary>
	/// Represents a documents report category which includes all project derived metrics.
	/// </summary>
	class DerivedMetricsCategory : IReportCategory
	{
		/// <summary>
		/// Название категории.
		/// </summary>
		public string Category
		{
			get { return "Derived metric"; }
		}

		/// <summary>
		/// Создает документ отчета производной метрики проекта.
		/// </summary>
		/// <param name="metric">Производная метрика проекта.</param>
		/// <param name="session">Активное соединение с базой данных.</param>
		/// <param name="project">Проект.</param>
		/// <returns>Документ отчета производной метрики проекта.</returns>
		private ReportInsightDocument CreateDocument(DerivedMetric metric, Session session, ProjectStorageHolder project)
		{
			// The document is created outside the try block, so any failure while filling it is
			// still returned as a document that carries an error item, rather than dropping the
			// metric.
			ReportInsightDocument metricDocument = ReportInsightDocument.CreateReportDocument(metric);
			try
			{
				metricDocument.Add(DocumentsReportGenerator.DescriptionItemName, metric.DocumentDescription);
				AddDerivedMetricDocumentation(metricDocument, session, project, metric);
				if (metric.ResultFormat != null)
					metricDocument.Add("Format", metric.ResultFormat.Name);
				DocumentationHelper.AddDimensionItems(metricDocument, session, project, metric, "Dimensions", false);
				DocumentationHelper.AddUsages(metricDocument, session, project, metric);
			}
			catch (Exception ex)
			{
				// The items added before the failure stay in the document, and the error item is
				// appended after them.
				metricDocument.AddError(ex);
			}
			return metricDocument;
		}

		/// <summary>
		/// Добавляет в документ информацию о производной метрики.
		/// </summary>
		/// <param name="document">Документ отчета.</param>
		/// <param name="session">Соединение с базой данных.</param>
		/// <param name="project">Проект.</param>
		/// <param name="derivedMetric">Производная метрика.</param>
		private void AddDerivedMetricDocumentation(ReportInsightDocument document, Session session, ProjectStorageHolder project, DerivedMetric derivedMetric)
		{
			if (derivedMetric.Statement != null)
			{
				// This "Based on" node is attached only if the visitor found at least one metric
				// operand, so a metric with no metric references gets no empty node.
				ReportInsightDocument referencesNode = new ReportInsightDocument("Based on", "references");
				AnotherKpiCollectorVisitor visitor = new AnotherKpiCollectorVisitor();
				derivedMetric.Statement.Accept(visitor);
				foreach (AnotherKPIOperand operand in visitor.Operands)
				{
					// Each reference carries the metric's id, which lets the stylesheet link to
					// the referenced metric's own document.
					referencesNode.AddChildReference(string.Format("{0} (Metric)", operand.Metric.Document.Name), operand.Metric.Document.Id);
				}
				if (referencesNode.Items.Count > 0)
					document.Items.Add(referencesNode);

				// The expression snapshot is served by the data service for the current session
				// and project. The category value tells that service which kind of document the id
				// refers to.
				string relativePath = string.Format("/WcfDataService/HtmlDataService.svc/raw/LoadMetricExpressionSnapshot?sessionId={0}&projectId={1}&documentId={2}&documentCategory={3}", session.Id, project.Project.ProjectId, derivedMetric.Id, DocumentHandler.GetAccessInfo(derivedMetric.GetType()).GetCategory());
				DocumentationHelper.AddExpressionInfo(document, derivedMetric.Statement, relativePath, "Expression");
			}
		}

		/// <summary>
		/// Гетерирует производные метрики.
		/// </summary>
		/// <param name="session"> Соединение с базой данных</param>
		/// <param name="project">Проект. </param>
		/// <returns>
		/// Список созданных документов для каждой из производных метрик.
		/// </returns>
		public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
		{
			// The result is lazy: CreateDocument runs on each enumeration. The generator
			// enumerates it only once.
			return project.Work.GetAllDocuments<DerivedMetric>().Select(metric => CreateDocument(metric, session, project));
		}
	}
}
