/*
 * Turns project R functions and models into RScriptParameters for execution. For calculation, each
 * function mapping is resolved to its function and given one SqlColumn per data argument, aliased
 * by the argument id. Mappings are then packed first-fit into groups that share an input data
 * variable name and agree on which table column each alias reads. Each group becomes one
 * RScriptParameters: a select of the group's columns plus the key column, and one function entry
 * per mapping. For model generation, the caller's select has its column aliases replaced by the
 * model's dimension keys.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal static class RScriptParametersBuilder
    {
        public static IEnumerable<RScriptParameters> CreateRFunctionCalculationParameters(Project project, SqlTable dataTable, string keyColumnDbName, IEnumerable<RFunctionMapping> functionMappings)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }            

            // Functions are looked up through the project's RFunctions indexer, and the project's
            // deploy connection is used.
            return CreateRFunctionCalculationParameters(
                getFunction: id => project.RFunctions[id],
                connectionInformation: project.DeployConnection,
                dataTable: dataTable,
                keyColumnDbName: keyColumnDbName,
                functionMappings: functionMappings,
                project: project);            
        }

        public static IEnumerable<RScriptParameters> CreateRFunctionCalculationParameters(
            Func<ObjectId, RFunction> getFunction,
            ConnectionInformation connectionInformation,
            SqlTable dataTable, 
            string keyColumnDbName, 
            IEnumerable<RFunctionMapping> functionMappings,
            Project project = null)
        {
            if (getFunction == null)
            {
                throw new ArgumentNullException("getFunction");
            }

            if (functionMappings == null)
            {
                throw new ArgumentNullException("functionMappings");
            }

            // The lookup result is paired with its mapping. For each data argument, Indexed yields
            // the argument as Key and its position as Value. The position picks the mapping's
            // column name, and the argument id becomes the alias prefix that grouping later
            // matches on. The pipeline is lazy and runs once in the loop below.
            var infos = functionMappings.Select(mapping => new { mapping, function = getFunction(mapping.FunctionId) }).
                Select(a =>
                {
                    return new
                    {
                        a.mapping,
                        a.function,
                        columns = a.function.DataArguments.Indexed().
                             Select(argument => new { argument, column = a.mapping.DataArgumentColumnDbNames[argument.Value] }).
                             Select(d => new SqlColumn(dataTable, d.column, d.argument.Key.Type.ToDbType(), true) { AliasPrefix = d.argument.Key.Id })
                    };
                }).
                Select(a => new FunctionInfo(a.mapping, a.function, a.columns));

            // First-fit grouping: Any stops at the first group that accepts the info, and only
            // when none does is a new group started. Example: A and B both read "df", with A
            // mapping x to c1 and B mapping x to c1 and y to c2, so they share a group. C reads
            // "df" with x mapped to c3, which conflicts, so it opens a second group.
            List<FunctionGroup> functionGroups = new List<FunctionGroup>();

            foreach (FunctionInfo info in infos)
            {
                if (!functionGroups.Any(group => group.TryAddMapping(info)))
                {
                    var newGroup = FunctionGroup.CreateNewGroup(info);
                    functionGroups.Add(newGroup);
                }
            }

            // A single Int key column is appended to every group's select and set on every result,
            // so each output row can be matched back to its source row.
            var keyColumn = new SqlColumn(dataTable, keyColumnDbName, ETypeKind.Int.ToDbType(), true)
            {
                AliasPrefix = "KeyColumnAlias"
            };

            // Deferred: each enumeration of the returned sequence builds new RScriptParameters
            // objects and calls getFunction again.
            return functionGroups.
                Select(functionGroup => new { functionGroup, dataFrameSelect = new SqlSelect(dataTable, functionGroup.Columns.Values.Append(keyColumn), null) }).
                Select(a =>
                {
                    var result = new RScriptParameters(connectionInformation, a.functionGroup.InputDataVariableName, a.dataFrameSelect, project)
                    {
                        ResultTable = dataTable,
                        KeyColumn = keyColumn
                    };

                    // Each mapping in the group is resolved again through getFunction. Value
                    // arguments pair each argument id with the mapping's value at that argument's
                    // position. ModelId and ModelSourceVariableName stay null when the function
                    // has no model. ResultTypes records the expected type at the R function,
                    // derived field and result dimension stages.
                    result.FunctionParameters.Add(a.functionGroup.Mappings.
                        Select(mapping => new { mapping, function = getFunction(mapping.FunctionId) }).
                        Select(d => new { d.mapping, d.function, modelId = d.function.Model?.ObjectId() }).
                        Select(i => new RScriptFunctionParameters
                        {
                            FunctionId = i.function.Id,
                            Script = i.function.Script,
                            ValueArguments = { i.function.ValueArguments.Indexed().
                                Select(argument => new { argument, value = i.mapping.ValueArguments[argument.Value] }).
                                Select(e => Pair.Create(e.argument.Key.Id, e.value)) },
                            ModelVariableName = i.function.ModelVariableName,
                            ModelSourceVariableName = i.function.Model?.Document.ModelVariableName,
                            ModelId = i.modelId,
                            ResultVariable = i.function.OutputDataVariable,
                            ResultColumn = new SqlColumn(dataTable, i.mapping.ResultColumnDbName, i.mapping.DerivedFieldType.Kind.ToDbType(), true),
                            ResultTypes =
                            {
                                { RFunctionStage.RFunction, i.function.OutputDataVariable.MetaType() },
                                { RFunctionStage.DerivedField, i.mapping.DerivedFieldType },
                                { RFunctionStage.ResultDimension, i.mapping.ResultDimensionType }
                            }
                        }));

                    return result;
                });
        }

        public static RScriptParameters CreateRModelGenerationParameters(Project project, RModel model, SqlSelect select, ConnectionInformation connection, DateTimeRange dateTimeRange, DateTime generationTime, string userName)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (select == null)
            {
                throw new ArgumentNullException("select");
            }

            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // Aliases are written to the result of MakeCopy, not to the select the caller passed
            // in.
            var replacedSelect = select.MakeCopy();

            var metadata = model.Dimensions().ToList();

            // Columns and model dimensions are paired by position, so column i gets the key of
            // dimension i. A select with more columns than the model has dimensions fails on the
            // list indexer.
            for (int i = 0; i < replacedSelect.Columns.Count; i++)
            {
                replacedSelect.Columns[i].AliasPrefix = metadata[i].Key;
            }

            var result = new RScriptParameters(connection, model.InputDataVariableName, replacedSelect, project)
            {
                Script = model.Script,
                GeneratedModel = new RScriptModelParameters(model.ModelVariableName, model.ObjectId())
                {
                    DateTimeRange = dateTimeRange,
                    GenerationTime = generationTime,
                    UserName = userName
                }
            };

            return result;
        }

        /// <summary>
        /// One mapping together with its resolved function and its data columns, which are
        /// materialized here so the lazy column query runs only once.
        /// </summary>
        private sealed class FunctionInfo
        {
            public FunctionInfo(RFunctionMapping mapping, RFunction function, IEnumerable<SqlColumn> columns)
            {
                Mapping = mapping ?? throw new ArgumentNullException("mapping");
                Function = function ?? throw new ArgumentNullException("function");
                Columns = columns.ToReadOnlyList();
            }

            public RFunctionMapping Mapping { get; }

            public RFunction Function { get; }

            public IReadOnlyCollection<SqlColumn> Columns { get; }
        }

        private sealed class FunctionGroup
        {
            public ICollection<RFunctionMapping> Mappings { get; } = new List<RFunctionMapping>();

            /// <summary>
            /// Keyed by alias prefix, which is a data argument id. Each id maps to the one table
            /// column the whole group reads for it.
            /// </summary>
            public IDictionary<string, SqlColumn> Columns { get; } = new Dictionary<string, SqlColumn>();

            private FunctionGroup(string inputDataVariableName)
            {
                if (string.IsNullOrEmpty(inputDataVariableName))
                {
                    throw new ArgumentNullException("inputDataVariableName");
                }

                InputDataVariableName = inputDataVariableName;
            }

            public string InputDataVariableName { get; }

            public static FunctionGroup CreateNewGroup(FunctionInfo info)
            {
                if (info == null)
                {
                    throw new ArgumentNullException("info");
                }

                // The new group takes its input variable name from the function and starts with
                // this mapping and all of its columns.
                var group = new FunctionGroup(info.Function.InputDataVariableName)
                {
                    Mappings = { info.Mapping }
                };

                group.Columns.Add(info.Columns.Select(column => Pair.Create(column.AliasPrefix, column)));

                return group;
            }

            /// <summary>
            /// A mapping joins only if it uses the same input data variable name and every alias it
            /// shares with the group points to the same column name. Example: the group has x→c1;
            /// info x→c1, y→c2 is accepted and adds y; info x→c3 is rejected.
            /// </summary>
            public bool TryAddMapping(FunctionInfo info)
            {
                if (info == null)
                {
                    throw new ArgumentNullException("info");
                }

                if (InputDataVariableName != info.Function.InputDataVariableName)
                {
                    return false;
                }

                // New aliases are collected and added only after every column passes, so a
                // rejected info leaves the group unchanged.
                var newColumns = new List<SqlColumn>();

                foreach (var column in info.Columns)
                {
                    // Null means the group has no column for this alias yet.
                    var currentColumn = Columns.GetValueOrDefault(column.AliasPrefix);

                    if (currentColumn == null)
                    {
                        newColumns.Add(column);
                    }
                    else if (currentColumn.Name != column.Name)
                    {
                        return false;
                    }
                }

                Mappings.Add(info.Mapping);
                Columns.Add(newColumns.Select(column => Pair.Create(column.AliasPrefix, column)));

                return true;
            }
        }
    }
}
