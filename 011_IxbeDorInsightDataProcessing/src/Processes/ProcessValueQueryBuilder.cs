/*
 * Builds process value queries and attaches them to an outer select. An instance query over the
 * instance table comes from ProcessQueryBuilder. A steps query selects over the steps table,
 * inner-joins that instance query on instance id and adds a previous-to-current transition
 * drill-down. ApplyProcesses then links the result's properties to dimensions, either through a
 * join or through an EXISTS filter. The constructor resolves the process by ObjectId, loads its
 * metadata and computes its key lists, which the later calls all use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.Process;
using Process = IxbeDor.Insight.DataDefs.Process.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessValueQueryBuilder
    {
        /// <summary>
        /// The transition drill-down column is typed as a string of length 255.
        /// </summary>
        private static readonly MetadataType TransitionColumnType = MetadataType.String.WithLength(255);

        public ProcessValueQueryBuilder(Project project, ProcessReaderParameters parameters)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            Project = project;
            Parameters = parameters;

            Process = Project.Processes[parameters.ObjectId];
            Metadata = MetadataService.GetProcess(Process);
            Keys = GetKeys(Process);
        }

        public Project Project { get; }

        public ProcessReaderParameters Parameters { get; }

        private Process Process { get; }

        private ProcessObjectMetadata Metadata { get; }

        /// <summary>
        /// GetKeys passes this comparer to Distinct so that repeated property-id lists collapse
        /// into one key.
        /// </summary>
        private static IEqualityComparer<IReadOnlyList<string>> DimensionNamesComparer { get; } = Comparers.Set<string>();

        /// <summary>
        /// Gets the key dimensions.
        /// A key can be the concatenation of multiple properties.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<string>> Keys { get; }

        /// <summary>
        /// A true argument selects the steps database name, and false selects the instance one. The
        /// final name format depends on the deploy database type.
        /// </summary>
        private string GetTableName(bool steps)
        {
            var databaseName = steps ? Metadata.StepsDbName : Metadata.DbName;
            return QueryExtensions.GenerateTableName(Parameters.SourceId.DeployDatabaseType, databaseName);
        }

        /// <summary>
        /// Builds an instance query using the instance table and required drilldowns.
        /// </summary>
        /// <param name="skipInstanceId">If true, the instance id expression wont be part of the query properties
        /// and wont be used as the primary key.</param>
        /// <param name="drilldownFactory">Defines properties that should be used for drilldowns.</param>
        /// <param name="instances">Instance query used in the transition drill down</param>
        public ProcessValueResult BuildInstanceResult(bool skipInstanceId, Func<DrillDownKey, ProcessDrillDownColumn> drilldownFactory = null, params ProcessValueResult[] instances)
        {
            var tableName = GetTableName(false);
            var builder = new ProcessQueryBuilder(Project, Parameters);
            return builder.BuildDrillDownsResult(tableName, skipInstanceId, drilldownFactory, instances);
        }

        /// <summary>
        /// Builds a step query using the steps table, applies the query over the instance query
        /// and creates a drilldown for the step transition.
        /// </summary>
        /// <param name="instances">Instance query to run over</param>
        /// <param name="drilldownFactory">Creates the column for the transition drilldown.</param>
        public ProcessValueResult BuildStepsResult(ProcessValueResult instances, Func<DrillDownKey, ProcessDrillDownColumn> drilldownFactory = null)
        {
            if (instances == null)
                throw new ArgumentNullException(nameof(instances));

            // Ensure that we are running correct method for transition drill-down
            if (Parameters.DrillDowns.Count != 1 && Parameters.DrillDowns.First().Key.Kind != DrillDownKind.ProcessTransition)
                throw new InvalidOperationException("Parameters.DrillDowns is supposed to have single DrillDownKind.ProcessTransition drilldown");

            // When no factory is supplied, the default ProcessDrillDownColumn.Factory creates the
            // transition column.
            var factory = drilldownFactory ?? ProcessDrillDownColumn.Factory;

            // Every Add on stepIndex appends a select column and returns the index that refers to
            // it. Later indexes therefore follow earlier ones.
            var stepIndex = new ExpressionIndexBuilder();
            var steps = new ProcessStepsTable(new SqlTable(Metadata.StepsDbName), Metadata);

            var mappings = new OrderedDictionary<string, ExpressionIndex>();
            // Each instance property is re-added to the step select under its original name. The
            // step result then exposes the same property names, but with indexes into the new
            // select.
            foreach (var property in instances.Properties)
            {
                var index = stepIndex.Add(property.Value);
                mappings.Add(property.Key, index);
            }

            // Define the drilldown for the transition:  previousStep - currentStep (IfNull([Step.PreviousStep.Step], '') + '-' + [Step.CurrentStep.Step])
            var transition = Parameters.DrillDowns.Single(item => item.Key.Kind == DrillDownKind.ProcessTransition);
            // For a previous step "A" and a current step "B" this yields "A-B". For a first step
            // whose previous step is null, IsNull substitutes the empty string and the result is
            // "-B".
            var transitionExpression = new SqlMathExpression(new ISqlOperand[]
                {
                    SqlExtensions.ToString(steps.PreviousStep.Expression)
                        .IsNull(SqlExtensions.EmptyString)
                        .Concat(new SqlConstant('-'.ToString()))
                        .Concat(SqlExtensions.ToString(steps.Step.Expression))
                })
                .Typed(TransitionColumnType);

            var transitionDrillDownFactory = factory(transition.Key);
            // The transition column is added after all the mapped properties, so its index comes
            // last.
            var transitionDrillDowns = new[] { Pair.Create(transitionDrillDownFactory, stepIndex.Add(transitionExpression)) };

            // Because the join is inner, step rows whose instance id is absent from the instance
            // query are dropped.
            var join = instances.InstanceId.Expression.MakeEquals(steps.InstanceId.Expression);

            var select = new SqlSelect(
                steps.Table,
                columns: stepIndex.Values,
                joins: new[] { SqlJoin.Inner(instances.Table, join) }
            );

            var instancesTableName = GetTableName(true);
            // No instance id is passed, so the step query's InstanceId is null. Its metadata is
            // taken from the instance result.
            var query = new ProcessValueQuery(
                query: select,
                metadata: instances.Metadata,
                properties: mappings,
                drilldowns: transitionDrillDowns);

            var keys = GetKeys(Process);
            // The result is labelled with the steps table name from GetTableName(true).
            var result = new ProcessValueResult(instancesTableName, query, keys);

            return result;
        }

        public void ApplyProcesses(SqlSelect select, ProcessValueResult result,
            IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> dimensions,
            DimensionMetadataCollection metadata,
            bool hasDrilldowns)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));

            // Drill-downs are re-keyed by the inner Key of each drill-down key, because ApplyJoin
            // takes the dictionary in that form.
            var drilldowns = result.DrillDowns.ToDictionary(item => item.Key.Key, item => item.Value);
            var dimensionLinks = ProcessValueOperations.CreateProcessDimensionLinks<ITypedExpression<SqlColumn>, ITypedExpression<ISqlExpression>>(Process, result.Properties, dimensions, metadata);

            // Create hashset for filter columns
            var filterColumns = Parameters.CustomIdFilters.Keys
                .Concat(Parameters.CustomValueFilters.Keys)
                .Distinct()
                .ToItemHashSet();

            // If ApplyJoin does not attach the result, the select is restricted with an EXISTS
            // filter instead. When BuildFilter returns null, the select is left unchanged.
            if (!ProcessValueOperations.ApplyJoin(select, result.Table, result.InstanceId, drilldowns, dimensionLinks,
                hasDrilldowns, filterColumns, Parameters.ApplyProcessDrilldownFiltersToDrilldownValues))
            {
                var filter = BuildFilter(result.Table, dimensionLinks);
                if (filter != null) select.AddFilter(filter);
            }
        }

        private ISqlExpression BuildFilter(ISqlCode source, ProcessDimensionLinks links)
        {
            if (links == null)
                throw new ArgumentNullException(nameof(links));

            // The equality expressions between the linked properties and dimensions become the
            // condition of an EXISTS over the source.
            var filters = links.BuildEqualExpression();
            return source.BuildExists(filters, Parameters.SourceId.DeployDatabaseType);
        }

        /// <summary>
        /// This public overload builds the links from caller-supplied properties and dimensions,
        /// then reuses the private EXISTS builder.
        /// </summary>
        public ISqlExpression BuildFilter<TProperty, TDimension>(ISqlCode source, IReadOnlyDictionary<string, TProperty> properties,
            IReadOnlyDictionary<string, TDimension> dimensions, DimensionMetadataCollection metadata)
            where TProperty : ITypedExpression<ISqlExpression>
            where TDimension : ITypedExpression<ISqlExpression>
        {
            var links = ProcessValueOperations.CreateProcessDimensionLinks(Process, properties, dimensions, metadata);
            return BuildFilter(source, links);
        }

        public static IReadOnlyList<IReadOnlyList<string>> GetKeys(Process process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            // The flag test accepts mappings whose direction includes FromRecordToProcess, even
            // when it is combined with other flags. Steps without such mappings add no key, and
            // repeated lists are dropped. For steps mapping [a,b], nothing, and [a,b], the keys
            // are [[a,b]].
            return process.Steps
                .Select(step => new
                {
                    step,
                    properties = step.VariableMapping
                        .Where(mapping => (mapping.Direction & ELinkDirection.FromRecordToProcess) == ELinkDirection.FromRecordToProcess)
                        .Select(mapping => mapping.ProcessPropertyId).ToList().AsReadOnly()
                })
                .Where(a => a.properties.Any())   // some steps wont have keys
                .Select(a => a.properties)
                .Distinct(DimensionNamesComparer)
                .ToList()
                .AsReadOnly();
        }
    }
}
