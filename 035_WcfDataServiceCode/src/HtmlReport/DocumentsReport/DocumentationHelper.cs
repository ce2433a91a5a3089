/*
 * Builds short text labels for a documentation report. It labels a DB mapping source as its
 * document name plus its kind, adds a suffix to dimension items used as time or weight, and turns
 * a time duration into text. The duration text is built from the interval's formatted name.
 */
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
using IxbeDor.Insight.DataDefs.KPITypeData.Helper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Publish;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code;

namespace WcfDataService.Code.HtmlReport.DocumentsReport {
    internal static partial class DocumentationHelper {


        /// <summary>
        /// A data-source mapping is tested first; any other source is labelled by the runtime type
        /// of its source document, and stays "Undefined" if none matches. The document name is used
        /// in every case, so a data-source mapping whose DataSource is null gives "DocName (Data
        /// source: Undefined)".
        /// </summary>
        static string GetSourceName(DBMappingSourceBase source) {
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
        /// Metric items are judged only by their Purpose. Other items count as time only when their
        /// Id equals the holder's TimeDimensionId. An empty string is returned otherwise, so the
        /// result can always be appended to a label.
        /// </summary>
        static object GetDimenstionItemType(IDimensionItemsHolder documentBase, DimensionItem item) {
            var metricItem = item as MetricDimensionItem;
            if (metricItem != null) {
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
        /// With IntervalCount 3, the result is "3 " followed by the formatted interval name.
        /// </summary>
        public static string FormatDateTimeDuration(this DateTimeDuration dateTimeDuration) {
            return string.Format("{0} {1}", dateTimeDuration.IntervalCount, dateTimeDuration.IntervalType.FormatTimeInterval());
        }

        public static string FormatTimeInterval(this ETimeInterval timeInterval) {
            return timeInterval.GetEnumDisplayName();
        }
    }
}
