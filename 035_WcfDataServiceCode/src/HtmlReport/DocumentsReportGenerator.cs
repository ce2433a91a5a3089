/*
 * Produces project documentation as an XML report containing a title, generation info, and one
 * category element per entry in the category list. Each category's documents are sorted
 * case-insensitively by name. In HTML mode the XML is passed through an XSLT stylesheet loaded
 * from the assembly directory. Otherwise the raw XML is returned with a stylesheet processing
 * instruction that points at a server path. GetDocumentation is the entry point: it resolves the
 * session and project from the token, generates the report, saves it to disk and returns it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Process;
using WcfDataService.Code.HtmlReport.ComponentDocumentationConverters;
using WcfDataService.Code.HtmlReport.DocumentsReport;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.ApplicationResources;
using log4net;

namespace WcfDataService.Code.HtmlReport
{
	/// <summary>
	/// Provides functionality for generating documents reports.
	/// </summary>
	internal class DocumentsReportGenerator
	{
		private readonly Session _session;
		/// <summary>
		/// Name of item where description is stored.
		/// </summary>
		public const string DescriptionItemName = "Description";

		/// <summary>
		/// Used for logging.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DocumentsReportGenerator));

		private const string ReportSchemeFile = "ReportTransform.xslt";
		private readonly ProjectStorageHolder _project;

		/// <summary>
		/// The order of this list sets the order of the category elements in the report.
		/// </summary>
		private readonly List<IReportCategory> _categories = new List<IReportCategory>
		                                                     	{
		                                                     		new DataSourcesCategory(),
		                                                     		new RecordsCategory(),
		                                                     		new MetricPoolsCategory(),
		                                                     		new DerivedMetricsCategory(),
		                                                     		new ProcessMetricsCategory(),
		                                                     		new ForecastMetricsCategory(),
		                                                     		new TranslationTablesCategory(),
		                                                     		new ProcessesCategory(),
		                                                     		new ExecutionPlanCategory(),
		                                                     		new ViewComponentsCategory()
		                                                     	};

		/// <summary>
		/// Cключает экземпляр класса <see cref="DocumentsReportGenerator"/>.
		/// </summary>
		/// <param name="session">Соединение с бд.</param>
		/// <param name="project">Проект.</param>
		public DocumentsReportGenerator(Session session, ProjectStorageHolder project)
		{
			_session = session;
			_project = project;
		}

		/// <summary>
		/// Генерирует отчет по компонентам проекта.
		/// </summary>
		/// <returns>Созданный отчет.</returns>
		public string GenerateReport(bool html)
		{
			string reportScheme = Path.Combine(FileDataProvider.GetDefaultAssemblyPath(), ReportSchemeFile);
			if (!html)
			{
				// In XML mode the stylesheet href becomes a server-relative path, so a browser
				// opening the XML fetches the stylesheet itself rather than a local file.
				reportScheme = "/wcfdataservice/ReportTransform.xslt";
			}
			StringBuilder builder = new StringBuilder();
			using (TextWriter textWriter = new StringWriter(builder))
			using (XmlTextWriter writer = new XmlTextWriter(textWriter))
			{
				writer.Formatting = Formatting.Indented;
				// The timestamp uses local time, a 12-hour clock with AM/PM and invariant culture,
				// so the text does not depend on server locale.
				string generatedOn = DateTime.Now.ToString("M/d/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
				string generatedBy = _session.User.Name;

				writer.WriteStartDocument();
				// The stylesheet processing instruction must precede the root element to associate
				// the XSLT with the document.
				writer.WriteProcessingInstruction("xml-stylesheet", string.Format("type=\"text/xsl\" href=\"{0}\"", reportScheme));
				writer.WriteStartElement("report");

				writer.WriteElementString("title", "Ixbedor Insight Documentation - " + _project.Project.Name + " Project");
				writer.WriteStartElement("info");
				writer.WriteElementString("generatedon", generatedOn);
				writer.WriteElementString("generatedby", generatedBy);
				writer.WriteEndElement();

				foreach (IReportCategory category in _categories)
				{
					// Categories may build their documents lazily; the actual work runs when the
					// sorted sequence below is enumerated, after the category element has been
					// opened.
					IEnumerable<ReportInsightDocument> documents = category.GetDocuments(_session, _project);
					writer.WriteStartElement("category");
					writer.WriteAttributeString("name", category.Category);
					// OrderBy buffers every document of the category before writing; lowercasing
					// the names makes "alpha" and "Beta" sort as a then b.
					foreach (ReportInsightDocument document in documents.OrderBy(a=>a.Name.ToLower()))
					{
						document.Write(writer);
					}
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			// XML mode stops here and returns the untransformed text.
			if (!html)
			{
				return builder.ToString();
			}

			// HTML mode runs a second pass: the generated XML is re-read from the string and
			// transformed with the local stylesheet file.
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(reportScheme);
			StringReader stringReader = new StringReader(builder.ToString());
			// The builder is replaced, so the returned string holds only the transform output.
			builder = new StringBuilder();
			using (TextWriter textWriter = new StringWriter(builder))
			using (XmlWriter writer = XmlWriter.Create(textWriter))
			{
				transform.Transform(XmlReader.Create(stringReader), writer);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Генерирует документирование проекта.
		/// </summary>
		/// <param name="serviceProvider">Провайдер.</param>
		/// <param name="token">Компонент токена.</param>
		/// <param name="html">True - сгенерировать отчет в формате html.</param>
		/// <returns>Документирование проекта.</returns>
		public static string GetDocumentation(ServiceProvider serviceProvider, ComponentToken token, bool html)
		{
			try
			{
				Session session = serviceProvider.GetSession(token.SessionId);
				Logger.DebugFormat("Generating documentation... Token: {0}.", token);
				DocumentsReportGenerator generator = new DocumentsReportGenerator(session, serviceProvider.GetProjectHolder(token));
				string documentation = generator.GenerateReport(html);
				
				// The result is saved as UTF-8 bytes, with an html or xml extension that matches
				// the mode.
				serviceProvider.SaveDataToDisk(Encoding.UTF8.GetBytes(documentation), html ? "html" : "xml", "Documentation");

				return documentation;
			}
			catch (Exception ex)
			{
				// Any failure is logged and rethrown with a fixed message, and the original
				// exception is kept as the inner exception.
				Logger.Error("Couldn't generate documentation.", ex);
				throw new Exception("Couldn't generate documentation.", ex);
			}
		}
	}
}
