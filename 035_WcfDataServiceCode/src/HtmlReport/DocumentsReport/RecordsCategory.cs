using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
	/// <summary>
	/// Represents a documents report category which includes all project records.
	/// </summary>
	class RecordsCategory : IReportCategory
	{
		/// <summary>
		/// Название категории.
		/// </summary>
		public string CategoryName
		{
			get { return "Record"; }
		}

		/// <summary>
		/// Генерирует записи.
		/// </summary>
		/// <param name="session">Соединение с базой данных.</param>
		/// <param name="project"> Проект.</param>
		/// <returns>Список созданных документов для каждой из записей.</returns>
		public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
		{
			// The result is lazy, and each record is built as the generator pulls it.
			return project.Work.GetAllDocuments<RecordDocument>().Select(record => CreateDocument(record, session, project));
		}

		/// <summary>
		/// Создает документ отчета записи проекта.
		/// </summary>
		/// <param name="record">Запись проекта.</param>
		/// <param name="session">Активное соединение с базой данных.</param>
		/// <param name="project">Проект.</param>
		/// <returns>Документ отчета записи проекта.</returns>
		private ReportInsightDocument CreateDocument(RecordDocument record, Session session, ProjectStorageHolder project)
		{
			ReportInsightDocument recordDocument = ReportInsightDocument.CreateReportDocument(record);
			try
			{
				recordDocument.Add(DocumentsReportGenerator.DescriptionItemName, record.DocumentDescription);
				// Each helper adds its own section in turn. If one throws, the later sections are
				// skipped and only an error item follows the sections added so far.
				DocumentationHelper.AddStorageSettings(recordDocument, record.StorageSettings);
				DocumentationHelper.AddMappingInfoWithQueries(recordDocument, record.DBMapping);
				DocumentationHelper.AddDimensions(recordDocument, session, project, record, "Fields");
				DocumentationHelper.AddUsages(recordDocument, session, project, record);
			}
			catch (Exception ex)
			{
				recordDocument.AddError(ex);
			}
			return recordDocument;
		}
	}
}
