/*
 * Gathers the text shown for a project's working documents into one set of strings. The set holds
 * document names, display names of dimension items, process step titles and metric group series
 * captions. All document kinds pass their names through ProcessDocument, and processes and metric
 * groups then add their extra parts. The HashSet drops duplicates, so a string shared by several
 * documents appears once.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.Reports;

namespace WcfDataService.Code
{
	public class DocumentsLocalizationHelper
	{
		public static HashSet<string> GetDocumentsKeys(ProjectStorageHolder project)
		{
			var keys = new HashSet<string>();

			//Metric Designer				
			DocumentsHelper.Folders(project.Work).ForEach(folder => ProcessDocument(folder, keys));
			DocumentsHelper.OlapContainers(project.Work).ForEach(olapContainer => ProcessDocument(olapContainer, keys));
			DocumentsHelper.Metrics(project.Work).ForEach(metric => ProcessDocument(metric, keys));
			DocumentsHelper.Records(project.Work).ForEach(record => ProcessDocument(record, keys));
			DocumentsHelper.TranslationTables(project.Work).ForEach(tt => ProcessDocument(tt, keys));

			//Process Designer
			DocumentsHelper.Processes(project.Work).ForEach(process => ProcessProcesses(process, keys));
			DocumentsHelper.MetricGroups(project.Work).ForEach(metricGroup => ProcessMetricGroup(metricGroup, keys));

			//Alerts
			DocumentsHelper.Alerts(project.Work).ForEach((alert) => ProcessDocument(alert, keys));

			//Scheduled reports
			DocumentsHelper.Reports(project.Work).ForEach(report => ProcessDocument(report, keys));

			//Regression
			DocumentsHelper.Regressions(project.Work).ForEach(regression => ProcessDocument(regression, keys));

			//PeerGroups
			DocumentsHelper.FilterPeerGroups(project.Work).ForEach(filterPerGroup => ProcessDocument(filterPerGroup, keys));

			return keys;
		}

		/// <summary>
		/// Only documents that hold dimension items add item names; all other documents add just
		/// their own name.
		/// </summary>
		private static void ProcessDocument(IIdentifiable document, HashSet<string> keys)
		{
			keys.Add(document.Name);
			var itemsHolder = document as IDimensionItemsHolder;
			if (itemsHolder == null)
				return;
			foreach (var item in itemsHolder.Items)
			{
				keys.Add(item.DisplayName);
			}
		}

		private static void ProcessProcesses(Process process, HashSet<string> keys)
		{
			ProcessDocument(process, keys);

			foreach (var step in process.Steps)
			{
				keys.Add(step.TitleOrEvent);
			}
		}

		private static void ProcessMetricGroup(MetricGroupDocument metricGroup, HashSet<string> keys)
		{
			ProcessDocument(metricGroup, keys);
			foreach (var metricSerie in metricGroup.Metrics)
			{
				// The cast to BaseSeries throws if a metric entry is not a BaseSeries, which
				// aborts the whole collection.
				keys.Add(((BaseSeries)metricSerie).Appearance.Caption);
			}
		}
	}
}
