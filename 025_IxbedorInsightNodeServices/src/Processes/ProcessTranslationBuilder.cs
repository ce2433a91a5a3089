/*
 * Builds, for one process, a lookup from each translated dimension key to a map of raw value to
 * display text, plus a map from step number to localized step name. The static entry point
 * resolves the project and process from the query parameters. A private instance then holds the
 * project, process, parameters and locale map and does the work. Each dimension's values come from
 * a query over its translation table run through the model containers. A translation whose own
 * Name dimension is translated is resolved further by recursion.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.DataDefs.Project;

namespace Ixbedor.Insight.Node.Services.Processes
{
	internal sealed class ProcessTranslationBuilder
	{
		/// <summary>
		/// Private, so instances come only from GetTranslations; the locale map is built once here
		/// and reused for every step name.
		/// </summary>
		private ProcessTranslationBuilder(ModelContainers containers, Project project, Process process, IQueryParameters parameters)
		{
			if (containers == null) {
				throw new ArgumentNullException("containers");
			}
			if (project == null) {
				throw new ArgumentNullException("project");
			}
			if (process == null) {
				throw new ArgumentNullException("process");
			}
			if (parameters == null) {
				throw new ArgumentNullException("parameters");
			}
			Project = project;
			Process = process;
			Parameters = parameters;
			Containers = containers;
			Localization = Project.LocalizationTables.GetTranslationMap(Parameters.Locale, null);
		}

		private Project Project
		{
			get;
		}

		private Process Process
		{
			get;
		}

		private IQueryParameters Parameters
		{
			get;
		}

		private ModelContainers Containers
		{
			get;
		}

		private ReadOnlyDictionary<string, string> Localization
		{
			get;
		}

		/// <summary>
		/// Requires an ObjectId on the parameters, naming either the process itself or a process
		/// metric. The result is keyed by dimension key, and the step entry sits under
		/// ProcessMetadata.Step.Key.
		/// </summary>
		public static ReadOnlyDictionary<string, ReadOnlyDictionary<object, object>> GetTranslations(ModelContainers containers, IQueryParameters parameters)
		{
			if (containers == null) {
				throw new ArgumentNullException("containers");
			}
			if (parameters == null) {
				throw new ArgumentNullException("parameters");
			}
			if (parameters.ObjectId == null) {
				throw new ArgumentException("parameters.ObjectId == null", "parameters");
			}
			Project project = containers.Projects[parameters.SourceId];
			ObjectId processId = GetProcessId(project, parameters.ObjectId.Value);
			Process data = project.Processes[processId];
			var builder = new ProcessTranslationBuilder(containers, project, data, parameters);
			return builder.GetTranslations();
		}

		private static ObjectId GetProcessId(Project project, ObjectId objectId)
		{
			if (project == null) {
				throw new ArgumentNullException("project");
			}
			// A metric is accepted only when it is a ProcessMetric and is mapped to the process it
			// belongs to; any other metric or object type throws.
			switch (objectId.ObjectType) {
				case ObjectType.Process: {
						return objectId;
					}
				case ObjectType.Metric: {
						var processMetric = project.Metrics[objectId] as ProcessMetric;
						if (processMetric != null) {
							return ObjectId.Process(processMetric.Process);
						}
						throw new InvalidOperationException(string.Format("Unsupported type of metric: {0}.", project.Metrics[objectId]));
					}
				default: {
						throw new InvalidOperationException(string.Format("Unsupported type of object: {0}.", objectId.ObjectType));
					}
			}
		}

		private ReadOnlyDictionary<string, ReadOnlyDictionary<object, object>> GetTranslations()
		{
			// Only dimensions that have a translation get an entry, and each such entry runs a
			// full query over its translation table.
			IEnumerable<KeyValuePair<string, ReadOnlyDictionary<object, object>>> dimensionTranslations =
				Process.Dimensions()
					.Where(dimension => dimension.Translation != null)
					.Select(dimension => new { dimension, translationTable = Project.TranslationTables[dimension.Translation.Id, null] })
					.Select(b => new { b, translations = GetTranslationDictionary(b.translationTable) })
					.Select(b => Pair.Create(b.b.dimension.Key, b.translations));
			// Each step maps from its number, boxed as object, to its localized title or event
			// name.
			ReadOnlyDictionary<object, object> stepTranslation = Process.Steps
					.Select(step => Pair.Create((object)step.Number, (object)GetStepName(step)))
					.ToDictionary()
					.AsReadOnly();
			var stepTranslations = Pair.Create(ProcessMetadata.Step.Key, stepTranslation);
			return dimensionTranslations.Concat(stepTranslations)
				.ToDictionary()
				.AsReadOnly();
		}

		private ReadOnlyDictionary<object, object> GetTranslationDictionary(TranslationTable translationTable)
		{
			// Queries the translation table itself for its Item Id series, restricted by the
			// caller's user filters so the translations follow the same filtering.
			var parameters = new ObjectQueryParameters() {
				SourceId = Project.SourceId,
				ObjectId = translationTable.ObjectId()
			};
			parameters.AllSerieses.Add(new QuerySeries(translationTable.ObjectId(), "Item Id", null));
			parameters.UserFilters.Add(Parameters.UserFilters);
			string containerId;
			ModelMetadata metadata;
			Containers.GetContainerInfo(parameters, out containerId, out metadata);
			Dictionary<object, object> translation;
			// Runs without a log and cannot be cancelled.
			ResultTable resultTable = Containers.Calculate(containerId, parameters, null, default(System.Threading.CancellationToken));
			// Every cell of every row contributes one pair from its value to its translation.
			translation = resultTable.Rows
				.SelectMany(row => row.Values, (row, cell) => new { row, cell })
				.Select(b => new { b, translation = (object)b.cell.Translation })
				.Select(b => new { b, value = (object)b.b.cell.Value })
				.Select(b => Pair.Create(b.value, b.b.translation))
				.ToDictionary();
			DimensionMetadata translationName = translationTable.Dimensions()["Name"];
			var translationTranslationTable = translationName.Translation != null ? (Project.TranslationTables[translationName.Translation]) : null;
			// When the Name dimension is itself translated, each translation is replaced by its
			// inner translation, and the original is kept when the lookup yields null. For
			// example, 7→"X" with an inner "X"→"Y" becomes 7→"Y".
			if (translationTranslationTable != null) {
				ReadOnlyDictionary<object, object> innerTranslation = GetTranslationDictionary(translationTranslationTable);
				translation = translation
					.Select(item => new { item, innerName = innerTranslation.GetValueOrDefault(item.Value) })
					.Select(b => Pair.Create(b.item.Key, b.innerName ?? b.item.Value))
					.ToDictionary();
			}
			return translation.AsReadOnly();
		}

		private string GetStepName(ProcessStep step)
		{
			return LocalizationTables.Translate(step.TitleOrEvent, Localization);
		}
	}
}
