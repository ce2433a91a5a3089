using System;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Processes
{
	/// <summary>
	/// Metric results over the process instances of a process container: the instance rows are
	/// grouped by the query's drill-downs (process drill-downs through the drill-down builder)
	/// and aggregated as a metric pool's rows are.
	/// </summary>
	internal sealed class ProcessMetricResultBuilder<TInstanceModel, TStepModel> : IResultBuilder
		where TInstanceModel : class
	{
		public ProcessMetricResultBuilder(ModelContainers containers, ObjectQueryParameters parameters, ProcessAccessor<TInstanceModel, TStepModel> accessor, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (accessor == null)
				throw new ArgumentNullException(nameof(accessor));

			var rows = accessor.Instances;
			var aggregationFactory = new NodeServiceAggregationFactory<TInstanceModel>(rows.Metadata, rows.Optimizations, log);
			Builder = parameters.DrillDowns.Any(drillDown => drillDown.Key.IsProcess)
				? (IResultBuilder)new MetricResultBuilderProcessDrillDown<TInstanceModel>(containers, parameters, rows, aggregationFactory, log)
				: new MetricResultBuilderSimple<TInstanceModel>(containers, parameters, rows, aggregationFactory, log);
		}

		private IResultBuilder Builder { get; }

		public ResultTable Calculate(CancellationToken cancellationToken = default)
		{
			return Builder.Calculate(cancellationToken);
		}
	}
}
