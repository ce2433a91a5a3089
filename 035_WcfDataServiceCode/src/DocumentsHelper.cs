using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace WcfDataService.Code
{
	/// <summary>
	/// Extension methods on a project's document storage, one per document kind, so callers can
	/// write storage.Metrics() and the like.
	/// </summary>
	public static class DocumentsHelper
	{
		/// <summary>
		/// Never returns an empty array: if no title color list is stored, one is loaded or created
		/// and returned alone.
		/// </summary>
		public static TitleColorList[] TitleColors(this IDocumentStorage projectStorage)
		{
			var tcl = projectStorage.GetAllDocuments<TitleColorList>();
			if (tcl.Length == 0)
			{
				var container = projectStorage.LoadOrCreateDocument<TitleColorList>();
				tcl = new[] { container };
			}
			return tcl;
		}

		/// <summary>
		/// Global groups come first, then the project's own, so code reading the result in order
		/// sees the global groups before the project groups.
		/// </summary>
		public static IDriverGroup[] MergedDriverGroups(this IDocumentStorage projectStorage, IEnumerable<GlobalDriverGroup> globalDriverGroups)
		{
			var list = new List<IDriverGroup>(globalDriverGroups);
			list.AddRange(projectStorage.DriverGroups());
			return list.ToArray();
		}

		public static DriverGroup[] DriverGroups(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<DriverGroup>();
		}

        public static BaseAlertDocument[] Alerts(this IDocumentStorage projectStorage)
		{
            return projectStorage.GetAllDocuments<BaseAlertDocument>();
		}

		public static ReportSchedule[] Reports(this IDocumentStorage projectStorage)
		{
            return projectStorage.GetAllDocuments<ReportSchedule>();
		}

		public static FilterPeerGroupDocument[] FilterPeerGroups(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<FilterPeerGroupDocument>();
		}

		public static RegressionDocument[] Regressions(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<RegressionDocument>();
		}

		public static MetricGroupDocument[] MetricGroups(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<MetricGroupDocument>();
		}

		/// <summary>
		/// Folders and OLAP containers are read as descriptors by type name, not as full documents.
		/// </summary>
		public static DocumentDescriptor[] Folders(this IDocumentStorage projectStorage)
		{
			return projectStorage.LoadDescriptors("Folder");
		}

		public static DocumentDescriptor[] OlapContainers(this IDocumentStorage projectStorage)
		{
			return projectStorage.LoadDescriptors("OlapMetricDocument");
		}

		public static Metric[] Metrics(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<Metric>();
		}

		public static RecordDocument[] Records(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<RecordDocument>();
		}

        public static TranslationTable[] TranslationTables(this IDocumentStorage projectStorage)
        {
            return projectStorage.GetAllDocuments<TranslationTable>();
        }

		public static ExecutionPlan[] ExecutionPlans(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<ExecutionPlan>();
		}

		public static Parameter[] Parameters(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<Parameter>();
		}

		public static Process[] Processes(this IDocumentStorage projectStorage)
		{
			return projectStorage.GetAllDocuments<Process>();
		}

		/// <summary>
		/// Unlike the array helpers, this always yields a single settings document, creating it
		/// when none exists.
		/// </summary>
		public static ConfigurationSettings ConfigurationSettings(this IDocumentStorage projectStorage)
		{
			return projectStorage.LoadOrCreateDocument<ConfigurationSettings>();
		}

        /// <summary>
        /// Returns null instead of throwing when the id is not found or cannot be loaded as T.
        /// </summary>
        public static T LoadDocumentOrNull<T>(this IDocumentStorage projectStorage, Guid id) where T : DocumentBase
        {
            T document;
            return projectStorage.TryLoadDocument(id, out document) ? document : null;
        }
        
    }
}
