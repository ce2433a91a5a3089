using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Expressions;
using IxbeDor.Insight.DataDefs.KPITypeData.Helper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Publish;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code;
using WcfDataService.Code.Global;
using WcfDataService.Code.UrlHelpers;

namespace WcfDataService.Code.HtmlReport.DocumentsReport {
    internal static class DocumentationHelper {
        public static void AddUsages(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
            DocumentBase documentBase) {
            var token = new ComponentToken(session.Id, project.Project.ProjectId);
            var resultReferences = ServiceProvider.Instance.DocumentProvider.GetPublishDocumentReferences(token,
                documentBase.Id, DocumentHandler.GetAccessInfo(documentBase.GetType()).GetCategory());
            // The usages section is built in full first and attached only when it has entries, so
            // a document that nothing uses adds no empty "Usages" block.
            ReportInsightDocument usages = AddReferenceItems(resultReferences);
            if (usages.Items.Count > 0) {
                document.Items.Add(usages);
            }
        }

        static ReportInsightDocument AddReferenceItems(IEnumerable<PublishDocumentReference> resultReferences) {
            var usages = new ReportInsightDocument("Usages", "usages");
            // Equality and the hash both come from UsedIn alone. Change one without the other and
            // Distinct stops merging duplicates.
            var comparer =
                new SimpleEqualityComparer<PublishDocumentReference>(
                    (r1, r2) => r1.ReferenceItem.UsedIn == r2.ReferenceItem.UsedIn, r => r.ReferenceItem.UsedIn.GetHashCode());


            // Several references can come from the same document. Distinct keys on
            // ReferenceItem.UsedIn, so each using document appears only once, and the first
            // reference seen for it supplies the name and id.
            foreach (PublishDocumentReference reference in resultReferences.Distinct(comparer)) {
                var catergoryName = VisualNameHelper.GetDocumentCategoryVisualName(reference.ReferenceItem.UsedInDocumentCategory);
                var subtitle = string.Format("{0} ({1})", reference.ReferenceItemDescriptor.Name, catergoryName);
                usages.Items.Add(new ReportDocumentItem(subtitle, string.Empty, reference.ReferenceItemDescriptor.Id.ToString(), null));
            }

            return usages;
        }

        public static void AddQueries(this ReportInsightDocument document, QueryDescription queryDescription) {
            if (queryDescription != null) {
                foreach (QueryDescription.PartDescription partDescription in queryDescription.PartDescriptions) {
                    document.AddQueryValue("Query", partDescription.Query);
                }
            }
        }
        public static void AddMappingInfoWithQueries(this ReportInsightDocument document, DBMapping dbMapping) {
            AddBasedOnInfo(document, dbMapping);
            AddQueries(document, dbMapping.QueryDescription);
        }

        public static void AddBasedOnInfo(this ReportInsightDocument document, DBMapping dbMapping) {
            if (dbMapping.RootSources.Count > 0) {
                ReportInsightDocument based = document.AddReferences("Based on");

                // The walk goes through the whole join tree: root sources plus every source
                // reached through JoinedSources, not just the top level.
                foreach (DBMappingSourceBase source in dbMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources)) {
                    based.Add(new ReportDocumentItem(GetSourceName(source), string.Empty, GetSourceId(source).ToString(), null));
                }
            }
        }

        private static Guid GetSourceId(DBMappingSourceBase source) {
            var dataSourceSource = source as DBMappingDataSource;

            if (dataSourceSource != null) {
                // A data-source mapping with no data source attached still gets an item. Its id
                // falls back to Guid.Empty, matching the "Undefined" name that GetSourceName gives
                // it.
                return dataSourceSource.DataSource != null ? dataSourceSource.DataSource.Id : Guid.Empty;
            }

            // Any source that is not a DBMappingDataSource must carry a SourceDocument with a
            // Document. Otherwise this dereference fails.
            return source.SourceDocument.Document.Id;
        }

        static string GetSourceName(DBMappingSourceBase source) {
            // "Undefined" remains only for a document source whose document is neither a
            // RecordDocument, a Metric nor a TranslationTable. The document name is still shown in
            // front of it.
            string typeName = "Undefined";
            var dataSourceSource = source as DBMappingDataSource;
            if (dataSourceSource != null) {
                string sourceName = dataSourceSource.DataSource != null ? dataSourceSource.DataSource.Name : "Undefined";
                typeName = string.Format("Data source: {0}", sourceName);
            } else if (source.SourceDocument.Document is RecordDocument) {
                typeName = "Record";
            } else if (source.SourceDocument.Document is Metric) {
                typeName = "Metric";
            } else if (source.SourceDocument.Document is TranslationTable) {
                typeName = "Translation Table";
            }
            return string.Format("{0} ({1})", source.SourceDocument.Document.Name, typeName);
        }

        /// <summary>
        /// Plain dimensions are emitted first, always with mapping info, and then derived fields as
        /// a separate section.
        /// </summary>
        public static void AddDimensions(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
            IDBMappingDocument mappingDocument, string name, IIdentifiable documentBase = null) {
            document.AddDimensionItems(session, project, mappingDocument, name, true);
            document.AddDerivedItems(session, project, mappingDocument, documentBase);
        }

        private static void AddDerivedItems(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
            IDBMappingDocument mappingDocument, IIdentifiable documentBase = null) {
            var fieldsDocument = new ReportInsightDocument("Derived fields", "derivedFields");

            // Derived fields are gathered from every source in the join tree, root and joined
            // alike.
            foreach (DBMappingSourceBase mappingSource in mappingDocument.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources)) {
                foreach (DerivedField derivedField in mappingSource.DerivedFields) {
                    // A derived field that feeds a usage-metric dimension is skipped here. This
                    // keeps it in line with AddDimensionItems, which hides usage-metric items.
                    if (IsMetricField(mappingDocument, mappingSource, derivedField)) {
                        continue;
                    }

                    Tuple<IDBField, IDBTable, DBMappingSourceBase> element = new Tuple<IDBField, IDBTable, DBMappingSourceBase>(derivedField, null, mappingSource);
                    // The snapshot link is tied to documentBase when the caller supplies one, and
                    // to the mapping document otherwise.
                    fieldsDocument.AddDerivedFieldSnapshot(session, project, documentBase ?? mappingDocument, element);
                }
            }

            if (fieldsDocument.Items.Count > 0) {
                document.Items.Add(fieldsDocument);
            }
        }

        private static bool IsMetricField(IDBMappingDocument mappingDocument, DBMappingSourceBase mappingSource, DerivedField derivedField) {
            // Only the first link whose SourceField matches the derived field is checked. Any
            // further links from the same field are not considered.
            MappingSourceLink link = mappingSource.Links.FirstOrDefault(link1 => link1.SourceField == derivedField.Id);

            if (link == null) {
                return false;
            }

            DimensionItem item;
            // A link whose target item is no longer in the document's items counts as not a metric
            // field, so the derived field is still listed.
            if (!mappingDocument.Items.TryGetItem(link.TargetItem, out item)) {
                return false;
            }

            return item is MetricDimensionItem && item.Purpose == DimensionPurpose.UsageMetric;
        }

        public static void AddDimensionItems(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
            IDimensionItemsHolder documentBase, string name, bool addMappingInfo) {
            var fieldsDocument = new ReportInsightDocument(name, "dimensions");
            // The bool becomes "true" or "false" in lower case, the form the report output reads
            // for hasMapping.
            fieldsDocument.Attributes.Add(new ReportDocumentItem("hasMapping", addMappingInfo.ToString().ToLower(), null, null));

            foreach (DimensionItem item in documentBase.Items) {
                var metricDimension = item as MetricDimensionItem;
                // Usage-metric items and virtual metric items are left out of the dimension list.
                // Every other item is listed, metric or not.
                if (metricDimension != null &&
                    (metricDimension.Purpose == DimensionPurpose.UsageMetric || metricDimension.IsVirtual)) {
                    continue;
                }
                fieldsDocument.CreateDimensionReportItem(session, project, documentBase, item, addMappingInfo);
            }

            if (fieldsDocument.Items.Count > 0) {
                document.Items.Add(fieldsDocument);
            }
        }

        static void CreateDimensionReportItem(this ReportInsightDocument fieldsDocument, Session session, ProjectStorageHolder project,
            IDimensionItemsHolder documentBase, DimensionItem item, bool addMappingInfo) {
            var info = new ReportInsightDocument(item.Id, "dimensionItem");
            fieldsDocument.Items.Add(info);
            // typedFieldName is the id plus a suffix such as " (Time)". For example, "Start
            // (Time)" for an item "Start" that is the document's time dimension.
            info.Attributes.Add(new ReportDocumentItem("typedFieldName", string.Format("{0}{1}", item.Id, GetDimenstionItemType(documentBase, item)), null, null));
            info.Attributes.Add(new ReportDocumentItem("type", item.Type.GetEnumDisplayName(), null, null));
            if (item.TranslationTable != null) {
                info.Attributes.Add(new ReportDocumentItem("translationTable", item.TranslationTable.Name, null, null));
                info.Attributes.Add(new ReportDocumentItem("translationTableId", item.TranslationTable.Id.ToString(), null, null));
            }
            if (item.Filter != null) {
                info.Attributes.Add(new ReportDocumentItem("userFilter", item.Filter.Name, null, null));
            }
            var mappingDocument = documentBase as IDBMappingDocument;
            if (addMappingInfo && mappingDocument != null) {
                Tuple<IDBField, IDBTable, DBMappingSourceBase> element =
                    mappingDocument.DBMapping.FindMappedElement(item).FirstOrDefault();
                if (element != null) {
                    info.Attributes.AddRange(GetSourceItemAttributes(element, true));
                }
            }
        }

        static object GetDimenstionItemType(IDimensionItemsHolder documentBase, DimensionItem item) {
            var metricItem = item as MetricDimensionItem;
            if (metricItem != null) {
                // A metric item gets a suffix only for the UsageTime and UsageWeight purposes. The
                // TimeDimensionId check applies to non-metric items only.
                switch (item.Purpose) {
                    case DimensionPurpose.UsageTime:
                        return " (Time)";
                    case DimensionPurpose.UsageWeight:
                        return " (Weight)";
                }
            } else {
                if (item.Id == documentBase.TimeDimensionId) {
                    return " (Time)";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// When addAttributes is true, it yields machine-readable camelCase attribute keys plus
        /// extra typed-name and type entries. When false, it yields human-readable labels such as
        /// "Source" and "Source item" only.
        /// </summary>
        public static IEnumerable<ReportDocumentItem> GetSourceItemAttributes(Tuple<IDBField, IDBTable, DBMappingSourceBase> element, bool addAttributes) {
            yield return new ReportDocumentItem(addAttributes ? "source" : "Source", element.Item3.AliasOrName, null, null);
            yield return new ReportDocumentItem(addAttributes ? "sourceField" : "Source item", element.Item1.Id, null, null);
            if (addAttributes) {
                yield return new ReportDocumentItem("typedSourceFieldName", string.Format("{0}{1}", element.Item1.Id, element.Item1 is DerivedField ? " (Derived)" : ""), null, null);
                if (element.Item1.Type != null) {
                    yield return new ReportDocumentItem("sourceType", element.Item1.Type.Value.GetEnumDisplayName(), null, null);
                }
            }
            string transformation = element.Item3.GetTransformationForField(element.Item1.Id);
            if (!string.IsNullOrEmpty(transformation)) {
                yield return new ReportDocumentItem(addAttributes ? "transformation" : "Transformation", transformation, null, null);
            }
        }

        public static void AddDerivedFieldSnapshot(this ReportInsightDocument document, Session session, ProjectStorageHolder project,
            IIdentifiable documentBase, Tuple<IDBField, IDBTable, DBMappingSourceBase> element, string name = null) {
            // The cast assumes Item1 is a DerivedField. Callers must only pass elements built from
            // derived fields.
            DerivedField fieldChange = (DerivedField)element.Item1;
            // The alias and field id are URL-encoded because they are free text. The session id,
            // project id and document id are inserted as they are.
            var snapshotPath = string.Format(
                "/WcfDataService/HtmlDataService.svc/raw/LoadDerivedFieldExpressionSnapshot?sessionId={0}&projectId={1}&documentId={2}&documentCategory={3}&sourceAlias={4}&fieldId={5}",
                session.Id, project.Project.ProjectId, documentBase.Id,
                DocumentHandler.GetAccessInfo(documentBase.GetType()).GetCategory(),
                HttpUtility.UrlEncode(element.Item3.AliasOrName), HttpUtility.UrlEncode(element.Item1.Id));
            document.AddExpressionInfo(fieldChange.TransformationExpression, snapshotPath, string.IsNullOrEmpty(name) ? element.Item1.Id : name);
        }

        public static void AddExpressionInfo(this ReportInsightDocument document, BaseStatement statement, string snapshotPath, string name) {
            var expressionDocument = new ReportInsightDocument(name, "expression");
            document.Items.Add(expressionDocument);
            var mathExpression = statement as MathExpression;
            // The checks run in order: an empty statement wins first, then the case UI, and only
            // then does the expression fall back to a server-rendered snapshot.
            if (StatementHelper.IsEmpty(statement)) {
                expressionDocument.Attributes.Add(new ReportDocumentItem("empty", "Empty", null, null));
            } else if (mathExpression != null && mathExpression.UseCaseUI) {
                // In case-UI mode only the first expression element is read as the conditional. If
                // it is anything else, the cast yields null and the expression is reported as
                // empty.
                var conditionalOperand = mathExpression.ExpressionElements.FirstOrDefault() as ConditionalOperand;
                expressionDocument.AddCaseExressionInfo(conditionalOperand, name);
            } else {
                expressionDocument.AddSnapshotDocument(snapshotPath);
            }
        }

        static void AddCaseExressionInfo(this ReportInsightDocument expressionDocument, ConditionalOperand conditionalOperand, string name) {
            if (conditionalOperand == null || conditionalOperand.Cases.Count == 0) {
                expressionDocument.Attributes.Add(new ReportDocumentItem("empty", "Empty", null, null));
                return;
            }
            ReportDocumentItem caseStatements = expressionDocument.Add("Case statements", string.Empty);
            foreach (ConditionalCase conditionalCase in conditionalOperand.Cases) {
                caseStatements.AddChild(new ReportDocumentItem(
                    string.Format("WHEN {0} THEN {1}", conditionalCase.WhenStatement, conditionalCase.ThenStatement),
                    string.Empty, null, null));
            }
        }

        public static void AddStorageSettings(this ReportInsightDocument document, DocumentStorageSettings storageSettings,
            bool addCalculatedInterval = true) {
            // With no storage settings the document is reported as not saved, and no granulation
            // details are added.
            if (storageSettings == null) {
                document.Add("Storage type", EEventSavingMode.DoNotSave.GetEnumDisplayName());
                return;
            }

            document.Add("Storage type", storageSettings.SaveToMetricsMart.GetEnumDisplayName());
            AddGranulationInformation(storageSettings.Granulation, document, addCalculatedInterval);
        }

        private static void AddGranulationInformation(DocumentInStorageGranulation storageGranulation, ReportInsightDocument document,
            bool addCalculatedInterval) {
            if (storageGranulation == null) {
                return;
            }

            if (addCalculatedInterval) {
                document.Add("Calculation Interval", storageGranulation.InitialInterval.FormatTimeInterval());
            }

            ReportDocumentItem switches = document.Add("Granulation swithes", string.Empty);
            // Both sampling switches are judged against the initial interval, not against each
            // other. Each one is listed only when its After value is set and it actually changes
            // the interval.
            AddGranulationSwitche(storageGranulation.Sampling1, storageGranulation.InitialInterval, switches);
            AddGranulationSwitche(storageGranulation.Sampling2, storageGranulation.InitialInterval, switches);

            if (!storageGranulation.DeleteAfter.IsNullOrEmpty()) {
                document.Add("Delete after", storageGranulation.DeleteAfter.FormatDateTimeDuration());
            }
        }

        static void AddGranulationSwitche(GranulationSwitch granulationSwitch, ETimeInterval initialInterval, ReportDocumentItem item) {
            if (granulationSwitch != null && !granulationSwitch.After.IsNullOrEmpty() && granulationSwitch.SwitchTo != initialInterval) {
                string title = string.Format("{0} after {1}", granulationSwitch.SwitchTo.FormatTimeInterval(),
                    granulationSwitch.After.FormatDateTimeDuration());
                item.AddChild(new ReportDocumentItem(title, string.Empty, null, null));
            }
        }

        public static string FormatDateTimeDuration(this DateTimeDuration dateTimeDuration) {
            // The count comes first, then the display name of the interval type. For example, a
            // count of 3 with a day interval becomes "3 " followed by that day name.
            return string.Format("{0} {1}", dateTimeDuration.IntervalCount, dateTimeDuration.IntervalType.FormatTimeInterval());
        }

        public static string FormatTimeInterval(this ETimeInterval timeInterval) {
            return timeInterval.GetEnumDisplayName();
        }
    }
}
