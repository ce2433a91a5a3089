/*
 * Log context for reading a process. On top of the project context it carries the process, its
 * reader parameters, dimension metadata and a step formatter. Swimlane groups and process filter
 * definitions are looked up in the parameters first, falling back to the base context when the
 * parameters are null or lack the item.
 */
using System;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Processes;


namespace IxbeDor.Insight.DataProcessing
{
	public sealed class ProcessReaderParametersLogContext : DataProcessingLogContext
	{
		public ProcessReaderParametersLogContext(Process process, Project project, ProcessReaderParameters parameters = null)
			: base(project)
		{
			{
				this.Process = process;
				this.Parameters = parameters;
				this.Dimensions = process?.Dimensions() ?? DimensionMetadataCollection.Empty;
				// A null process gives an empty step table, so FormatStep falls back to the bare
				// number. Duplicate step numbers would make ToDictionary throw.
				var steps = process?.Steps.ToDictionary(item => item.Number, item => item.TitleOrEvent).AsReadOnly() ?? Sequence.EmptyReadOnlyDictionary<int, string>();
				// For step 3 titled Approve, the output is "3 ($Approve)": the dollar sign before
				// the brace is printed literally.
				this.FormatStep = step => steps.TryGetValue(step, out string value) ? $"{step} (${value})" : step.ToString();
			}
			// Without parameters, a default parameter set that carries only the project is used.
			this.ExpressionCalculatorParameters = parameters?.GetObjectExpressionCalculatorParameters(this.Project) ?? new Expressions.ObjectExpressionContextualVisitor<Optional<object>>.Parameters
			{
				Project = project
			};
		}

		public Process Process
		{
			get;
		}

		public ProcessReaderParameters Parameters
		{
			get;
		}

		public DimensionMetadataCollection Dimensions
		{
			get;
		}

		public Func<int, string> FormatStep
		{
			get;
		}

		internal Expressions.ObjectExpressionContextualVisitor<Optional<object>>.Parameters ExpressionCalculatorParameters
		{
			get;
		}

		/// <summary>
		/// A null project leaves the process null, which yields empty dimensions and steps.
		/// </summary>
		public static ProcessReaderParametersLogContext Create(ObjectId processId, Project project, ProcessReaderParameters parameters = null)
			=> new ProcessReaderParametersLogContext(project?.Processes[processId], project, parameters);

		protected override QuerySwimlaneGroup GetSwimlaneLogItemCore(Guid id) => this.Parameters?.SwimlaneGroups.GetItemOrDefault(id) ?? base.GetSwimlaneLogItemCore(id);

		protected override QueryProcessFilterDefinition GetProcessFilterDefinitionLogItemCore(ObjectId id) => this.Parameters?.ProcessFilterDefinitions.GetItemOrDefault(id) ?? base.GetProcessFilterDefinitionLogItemCore(id);
	}
}
