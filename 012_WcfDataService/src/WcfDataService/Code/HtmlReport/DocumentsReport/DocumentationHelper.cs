/*
 * Fills a ReportInsightDocument tree with report sections about one document: the places that use
 * it (fetched from the document provider), the sources a DB mapping is based on, its query
 * strings, its dimension items and where they are mapped from, its derived fields, its expressions
 * and its storage granulation. Each Add method builds a child ReportInsightDocument and fills it
 * with attributes or children. Several of them attach that child to the parent only when it gained
 * items, so empty sections are left out of the report. Mapping sources are walked as a tree
 * through JoinedSources. Derived-field and non-case expressions appear as a link to a
 * LoadDerivedFieldExpressionSnapshot endpoint, built from the session, project, document and field
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Helper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Publish;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
	internal static partial class DocumentationHelper
	{
		/// <summary>
		/// Builds a component token from the session and project ids and asks the document provider
		/// for the publish references to this document under its category. A "usages" section is
		/// appended only if at least one reference remains after deduplication.
		/// </summary>
		public static void AddUsages(this ReportInsightDocument document, Session session,
			ProjectStorageHolder project, DocumentBase documentBase)
		{

			ComponentToken _componentToken = new ComponentToken(session.Id, project.Project.ProjectId);

			var result = WebServiceProvider.Instance.DocumentProvider.GetPublishDocumentReferences(_componentToken,
				documentBase.Id, DocumentHandler.GetAccessInfo(documentBase.GetType()).GetCategory());

			ReportInsightDocument usagesDocument = 	AddReferenceItems(result);

			if (usagesDocument.Items.Count > 0)
			{
				document.Items.Add(usagesDocument);
			}
		}

		/// <summary>
		/// Distinct keeps the first reference for each distinct ReferenceItem.UsedIn, in input
		/// order, so three references where two share UsedIn give two children. Each child is named
		/// and identified by its descriptor and carries a refCategory attribute.
		/// </summary>
		private static ReportInsightDocument AddReferenceItems(IEnumerable<PublishDocumentReference> resultReferences)
		{
			ReportInsightDocument usages = new ReportInsightDocument("usages", "usages");

			// Equality and hash both use only UsedIn, which keeps them consistent for Distinct.
			var referenceComparer = new SimpleEqualityComparer<PublishDocumentReference>(
				(r1, r2) => r1.ReferenceItem.UsedIn == r2.ReferenceItem.UsedIn,
				r => r.ReferenceItem.UsedIn.GetHashCode());

			foreach (var userReference in resultReferences.Distinct(referenceComparer))
			{
				var usageItem = usages.AddChildReference(userReference.ReferenceItemDescriptor.Name, userReference.ReferenceItemDescriptor.Id);
				usageItem.Attributes.Add(new ReportDocumentItem("refCategory", userReference.ReferenceItem.UsedInDocumentCategory));
			}

			return usages;
		}

		/// <summary>
		/// Adds one "query" value per query part, in part order. A null description adds nothing.
		/// </summary>
		public static void AddQueries(this ReportInsightDocument document, QueryDescription queryDescription)
		{
			if (queryDescription == null)
			{
				return;
			}
			foreach (var queryDescriptionPart in queryDescription.PartDescriptions)
			{
				document.AddQueryValue("query", queryDescriptionPart.QueryStr);
			}
		}

		public static void AddMappingInfoWithQueries(this ReportInsightDocument document, DBMapping dbMapping)
		{
			// The basedOn references come before the query values in the output.
			document.AddBasedOnInfo(dbMapping);
			document.AddQueries(dbMapping.QueryDescription);
		}

		public static void AddBasedOnInfo(this ReportInsightDocument document, DBMapping dbMapping)
		{
			// With no root sources, no basedOn node is created at all.
			if (dbMapping.RootSources.Count <= 0)
			{
				return;
			}

			var basedOnDocument = document.AddReferences("basedOn");
			// Yields each root source and, recursively, the sources joined to it, so every source
			// in the join tree gets one child reference.
			var joinedSources = dbMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources);
			foreach (var source in joinedSources)
			{
				var sourceReferenceTag = basedOnDocument.AddChildReference(source.SourceDocument.Document.Name, GetSourceId(source));
				// Data-source-table sources also get a dataSourceName attribute, which is
				// "Undefined" when no data source is set.
				DBMappingDataSource dbMappingDataSource = source as DBMappingDataSource;
				sourceReferenceTag.Attributes.Add(new ReportDocumentItem("refCategory", GetCategory(source)));
				if (dbMappingDataSource != null)
				{
					sourceReferenceTag.Attributes.Add(new ReportDocumentItem("dataSourceName",
						dbMappingDataSource.DataSource != null ? dbMappingDataSource.DataSource.Name : "Undefined"));
				}
			}
		}

		/// <summary>
		/// Table sources are identified by their data source id, or Guid.Empty when none is set.
		/// All other sources use the id of their source document.
		/// </summary>
		private static Guid GetSourceId(DBMappingSourceBase source)
		{
			DBMappingDataSource dbMappingDataSource = source as DBMappingDataSource;
			if (dbMappingDataSource != null)
			{
				return dbMappingDataSource.DataSource != null ? dbMappingDataSource.DataSource.Id : Guid.Empty;
			}

			return source.SourceDocument.Document.Id;
		}

		/// <summary>
		/// The DBMappingDataSource check comes first, so such a source is always "DataSourceTable"
		/// whatever its document is. Document kinds not listed here give an empty category.
		/// </summary>
		private static string GetCategory(DBMappingSourceBase source)
		{
			if (source is DBMappingDataSource)
			{
				return "DataSourceTable";
			}
			
			if (source.SourceDocument.Document is RecordDocument)
			{
				return "Record";
			}

			if (source.SourceDocument.Document is Metric)
			{
				return "Metric";
			}

			if (source.SourceDocument.Document is TranslationTable)
			{
				return "TranslationTable";
			}

			return string.Empty;
		}

		public static void AddDimensions(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
			IDBMappingDocument mappingDocument, string name, IIdentifiable documentBase = null)
		{
			// Mapping info is always switched on here. documentBase, when given, replaces the
			// mapping document as the identity used in the derived-field snapshot links.
			AddDimensionItems(document, session, project, mappingDocument, name, true);
			AddDerivedItems(document, session, project, mappingDocument, documentBase);
		}

		private static void AddDerivedItems(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
			IDBMappingDocument mappingDocument, IIdentifiable documentBase = null)
		{
			// Collects the derived fields of every source in the mapping tree into a
			// "derivedFields" section and skips fields that feed a metric argument item. The
			// section is attached only if it has items.
			ReportInsightDocument fieldsDocument = new ReportInsightDocument("derivedFields", "derivedFields");

			var joinedSources = mappingDocument.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources);
			foreach (var mappingSource in joinedSources)
			{
				foreach (DerivedField derivedField in mappingSource.DerivedFields)
				{
					if (!IsMetricField(mappingDocument, mappingSource, derivedField))
					{
						// A derived field has no table, so the table slot is null. The source in
						// the third slot supplies the alias for the snapshot link, and the field
						// id becomes the section name.
						var dbField = new Tuple<IDBField, IDBTable, DBMappingSourceBase>(derivedField, null, mappingSource);
						fieldsDocument.AddDerivedFieldSnapshot(session, project, documentBase ?? mappingDocument, dbField, dbField.Item1.Id);
					}
				}
			}

			if (fieldsDocument.Items.Count > 0)
			{
				document.Items.Add(fieldsDocument);
			}
		}

		/// <summary>
		/// True only when all of these hold: the first link of the source whose SourceField equals
		/// the field id exists, its target item is found among the mapping document's items, and
		/// that item is a MetricDimensionItem with Argument purpose.
		/// </summary>
		private static bool IsMetricField(IDBMappingDocument mappingDocument, DBMappingSourceBase mappingSource,
			DerivedField derivedField)
		{
			var mappingSourceLink = mappingSource.Links.FirstOrDefault(link => link.SourceField == derivedField.Id);
			if (mappingSourceLink == null)
			{
				return false;
			}
			DimensionItem targetField;
			if (!mappingDocument.Items.TryGetItem(mappingSourceLink.TargetItem, out targetField))
			{
				return false;
			}

			return targetField is MetricDimensionItem && targetField.Purpose == DimensionPurpose.Argument;
		}

		public static void AddDimensionItems(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
			IDimensionItemsHolder documentBase, string name, bool addMappingInfo)
		{
			// hasMapping holds the lowercase text of the flag, "true" or "false".
			ReportInsightDocument fieldsDocument = new ReportInsightDocument(name, "dimensions");
			fieldsDocument.Attributes.Add(new ReportDocumentItem("hasMapping", addMappingInfo.ToString().ToLower()));
			foreach (DimensionItem item in documentBase.Items)
			{
				MetricDimensionItem metricDimensionItem = item as MetricDimensionItem;
				// Non-metric items are always listed. Metric items are listed only when they are
				// neither arguments nor virtual; for example, a metric item with Time purpose that
				// is not virtual is included, while any virtual one is left out.
				if (metricDimensionItem == null || (metricDimensionItem.Purpose != DimensionPurpose.Argument && !metricDimensionItem.IsVirtual))
				{
					fieldsDocument.CreateDimensionReportItem(session, project, documentBase, item, addMappingInfo);
				}
			}

			if (fieldsDocument.Items.Count > 0)
			{
				document.Items.Add(fieldsDocument);
			}
		}

		/// <summary>
		/// Creates one "dimensionItem" node per item and attaches it to the parent before filling
		/// it. It records the field id, lowercase isTime and isWeight flags and the type, plus the
		/// translation table and filter when these are set.
		/// </summary>
		private static void CreateDimensionReportItem(this ReportInsightDocument fieldsDocument, Session session,
			ProjectStorageHolder project, IDimensionItemsHolder documentBase, DimensionItem item, bool addMappingInfo)
		{
			ReportInsightDocument fieldDocument = new ReportInsightDocument(item.Id, "dimensionItem");
			fieldsDocument.Items.Add(fieldDocument);
			fieldDocument.Attributes.Add(new ReportDocumentItem("fieldId", item.Id));
			fieldDocument.Attributes.Add(new ReportDocumentItem("isTime",IsTimeField(documentBase,item).ToString().ToLower()));
			fieldDocument.Attributes.Add(new ReportDocumentItem("isWeight", IsWeightField(documentBase, item).ToString().ToLower()));
			fieldDocument.Attributes.Add(new ReportDocumentItem("type", item.Type.ToString()));
			if (item.TranslationTable != null)
			{
				fieldDocument.Attributes.Add(new ReportDocumentItem("translationTable", item.TranslationTable.Name));
				fieldDocument.Attributes.Add(new ReportDocumentItem("translationTableId", item.TranslationTable.Id.ToString()));
			}

			if (item.Filter != null)
			{
				fieldDocument.Attributes.Add(new ReportDocumentItem("userFilter", item.Filter.Name));
			}

			var mappingDocument = documentBase as IDBMappingDocument;
			// Source attributes are added only when mapping info is requested and the holder is a
			// DB mapping document. Only the first mapped element found for the item is used.
			if (addMappingInfo && mappingDocument != null)
			{
				var mappedElement = mappingDocument.DBMapping.FindMappedElement(item).FirstOrDefault();
				if (mappedElement != null)
				{
					fieldDocument.Attributes.AddRange(GetSourceItemAttributes(mappedElement, true));
				}
			}
		}

		/// <summary>
		/// Metric items decide by their Purpose. Other items count as time fields when their id
		/// equals the holder's TimeDimensionId.
		/// </summary>
		private static bool IsTimeField(IDimensionItemsHolder documentBase, DimensionItem item)
		{
			var metricDimensionItem = item as MetricDimensionItem;
			return metricDimensionItem != null
				? item.Purpose == DimensionPurpose.Time
				: item.Id == documentBase.TimeDimensionId;
		}

		/// <summary>
		/// Returns a boxed bool. Its ToString gives "True" or "False", which the caller lowers.
		/// </summary>
		private static object IsWeightField(IDimensionItemsHolder documentBase, DimensionItem item)
		{
			return item is MetricDimensionItem && item.Purpose == DimensionPurpose.Weight;
		}

		/// <summary>
		/// Yields lazily. With addAttributes the keys are plain, and the typed field name and the
		/// source type, when set, are added; a derived field "Amount" shows as "Amount (Derived)".
		/// Without it, the keys get the "dimensionsTable." prefix and those extras are skipped.
		/// </summary>
		public static IEnumerable<ReportDocumentItem> GetSourceItemAttributes(Tuple<IDBField, IDBTable, DBMappingSourceBase> element,
			bool addAttributes)
		{
			yield return new ReportDocumentItem(GetSourceItemKey("source", addAttributes), element.Item3.AliasOrName);
			yield return new ReportDocumentItem(GetSourceItemKey("sourceItem", addAttributes), element.Item1.Id);
			if (addAttributes)
			{
				yield return new ReportDocumentItem("typedSourceFieldName", $"{element.Item1.Id}{(element.Item1 is DerivedField ? " (Derived)" : "")}");
				if (element.Item1.Type.HasValue)
				{
					yield return new ReportDocumentItem("sourceType", element.Item1.Type.Value.ToString());
				}
			}

			// A transformation attribute appears only when the source's first link for this field
			// has one.
			var mappingLink = element.Item3.Links.FirstOrDefault(l => l.SourceField == element.Item1.Id);
			if (mappingLink != null && mappingLink.HasTransformation())
			{
				yield return new ReportDocumentItem(GetSourceItemKey("transformation", addAttributes), mappingLink.Transformation);
			}
		}

		private static string GetSourceItemKey(string name, bool addAttributes)
		{
			// For example, ("source", false) gives "dimensionsTable.source" and ("source", true)
			// gives "source".
			return string.Format("{0}{1}", addAttributes ? "" : "dimensionsTable.", name);
		}

		public static void AddDerivedFieldSnapshot(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
			IIdentifiable documentBase, Tuple<IDBField, IDBTable, DBMappingSourceBase> element, string name = null)
		{
			// The direct cast throws InvalidCastException if the field in the tuple is not a
			// DerivedField.
			DerivedField field = (DerivedField)element.Item1;
			string path =
				$"/WcfDataService/HtmlDataService.svc/raw/LoadDerivedFieldExpressionSnapshot?sessionId={session.Id}&projectId={project.Project.ProjectId}&documentId={documentBase.Id}&documentCategory={DocumentHandler.GetAccessInfo(documentBase.GetType()).GetCategory()}&sourceAlias={HttpUtility.UrlEncode(element.Item3.AliasOrName)}&fieldId={HttpUtility.UrlEncode(element.Item1.Id)}";
			document.AddExpressionInfo(field.TransformationExpression, path, name);
		}

		/// <summary>
		/// Always adds an expression node, named after name or "expression" when name is empty. An
		/// empty statement is only marked "empty". A math expression that uses the case UI is
		/// written out as case lines; anything else is shown through the snapshot link.
		/// </summary>
		public static void AddExpressionInfo(this ReportInsightDocument document, BaseStatement statement, string snapshotPath, string name = null)
		{
			ReportInsightDocument statementDocument = new ReportInsightDocument(string.IsNullOrEmpty(name) ? "expression" : name, "expression");
			document.Items.Add(statementDocument);
			if (StatementHelper.IsEmpty(statement))
			{
				statementDocument.Attributes.Add(new ReportDocumentItem("empty", "empty"));
				return;
			}
			MathExpression expression = statement as MathExpression;
			if (expression != null && expression.UseCaseUI)
			{
				// Only the first expression element is read. If it is not a ConditionalOperand,
				// the cast gives null and the node is marked empty.
				statementDocument.AddCaseExressionInfo(expression.ExpressionElements.FirstOrDefault() as ConditionalOperand, name);
			}
			else
			{
				statementDocument.AddSnapshotDocument(snapshotPath);
			}
		}

		/// <summary>
		/// Writes one "WHEN {0} THEN {1}" line per case under a caseStatements node; the doubled
		/// braces in the interpolated string produce the literal placeholders that AddFormatString
		/// fills.
		/// </summary>
		private static void AddCaseExressionInfo(this ReportInsightDocument expressionDocument, ConditionalOperand conditionalOperand, string name)
		{
			if (conditionalOperand == null || conditionalOperand.Cases.Count == 0)
			{
				expressionDocument.Attributes.Add(new ReportDocumentItem("empty", "empty"));
				return;
			}
			var caseExpressionNode = expressionDocument.AddFormatText("caseStatements", string.Empty);
			foreach (ConditionalCase conditionalCase in conditionalOperand.Cases)
			{
				caseExpressionNode.AddFormatString("", $"WHEN {{0}} THEN {{1}}", conditionalCase.WhenStatement, conditionalCase.ThenStatement);
			}
		}
		public static void AddStorageSettings(this ReportInsightDocument document, DocumentStorageSettings storageSettings, bool addCalculatedInterval = true)
		{
			// The storage details node is always added. Null settings are shown as DontSave, and
			// no granulation is added for them.
			document.AddChildDocument("strings.documentStorageOptionsDialog.storageDetails", false)
				.AddFormatString("strings.documentStorageOptionsDialog.storageOptions", "{0}", storageSettings == null ? EEventSavingMode.DontSave : storageSettings.SaveToMetricsMart);
			if (storageSettings != null)
			{
				AddGranulationInformation(storageSettings.Granulation, document, addCalculatedInterval);
			}
		}

		/// <summary>
		/// The initial interval appears only when addCalculatedInterval is set. Up to two switches
		/// are grouped under switchTo, which is attached only if at least one is written.
		/// deleteAfter appears as the interval count followed by the interval type when it is set.
		/// </summary>
		private static void AddGranulationInformation(DocumentInStorageGranulation storageGranulation, ReportInsightDocument document, bool addCalculatedInterval)
		{
			if (storageGranulation == null)
			{
				return;
			}
			if (addCalculatedInterval)
			{
				document.AddFormatString("strings.documentStorageOptionsDialog.initialInterval", "{0}", storageGranulation.InitialInterval);
			}
			var switchTo = ReportInsightDocument.CreateFormatItem("strings.documentStorageOptionsDialog.switchTo");
			AddGranulationSwitche(storageGranulation.Sampling1, storageGranulation.InitialInterval, switchTo);
			AddGranulationSwitche(storageGranulation.Sampling2, storageGranulation.InitialInterval, switchTo);
			if (switchTo.Items.Count > 0)
			{
				document.Items.Add(switchTo);
			}
			if (!storageGranulation.DeleteAfter.IsNullOrEmpty())
			{
				document.AddFormatString("strings.documentStorageOptionsDialog.deleteAfter", "{0} {1}", storageGranulation.DeleteAfter.IntervalCount, storageGranulation.DeleteAfter.IntervalType);
			}
		}

		private static void AddGranulationSwitche(GranulationSwitch granulationSwitch,
			ETimeInterval initialInterval, ReportInsightDocument item)
		{
			// Skips a missing switch, a switch with no After interval, and a switch whose target
			// equals the initial interval, since that would not change the granulation.
			if (granulationSwitch == null || granulationSwitch.After.IsNullOrEmpty() || granulationSwitch.SwitchTo == initialInterval)
			{
				return;
			}
			item.AddFormatText("","granulationSwitche", granulationSwitch.SwitchTo, granulationSwitch.After.IntervalCount, granulationSwitch.After.IntervalType);
		}
	}
}
