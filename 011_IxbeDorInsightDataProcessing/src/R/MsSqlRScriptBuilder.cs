/*
 * Generates a T-SQL batch that runs R code in SQL Server through sp_execute_external_script, in
 * one of two shapes. The function path declares binary variables loaded from the models table,
 * creates a temporary table, inserts the R output into it, then updates the result table through a
 * join and drops the temporary table. The model path declares an output variable, runs the user
 * script, serializes the named R object and replaces the model's row by delete-then-insert inside
 * a transaction. Both paths depend on the helpers emitting text in strict order, because several
 * of them open, continue or close pieces of the same EXEC statement.
 */
using System;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
// ReSharper disable StringLiteralTypo

namespace IxbeDor.Insight.DataProcessing.R
{
    /// <summary>
    /// Reads everything from the inherited Parameters and QueryEnvironment and holds no state of
    /// its own besides the constant below, so each build starts from a fresh RTextBuilder.
    /// </summary>
    internal sealed class MsSqlRScriptBuilder : RScriptBuilder
    {
        private const string ModelType = "varbinary(max)";

        public MsSqlRScriptBuilder(RScriptParameters parameters)
            : base(parameters)
        {
        }

        protected override RScript BuildInternal(RScriptBuilderParameters builderParameters)
        {
            // A non-null GeneratedModel selects the model-generation script, which never reads
            // FunctionParameters; otherwise the script computes function results.
            return new RScript(Parameters.GeneratedModel != null
                                   ? BuildModelGenerationScript(builderParameters, Parameters.GeneratedModel)
                                   : BuildFunctionCalculationScript(builderParameters));
        }

        protected override IRScriptExecutor CreateExecutorInternal(IConnectionContext connectionContext = null)
        {
            return new DbRScriptExecutor(Parameters.Connection, connectionContext);
        }

        private string BuildFunctionCalculationScript(RScriptBuilderParameters builderParameters)
        {
            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }
            RTextBuilder builder = new RTextBuilder(QueryEnvironment, builderParameters.AddComments);

            // Must precede the EXEC, because it declares the T-SQL variables that
            // AddFunctionModelParams later passes into the script by name.
            AddModelSelects(builder);
            var resultRTable = PrepareRTable(builder);
            // With INSERT ... EXEC, the rows of OutputDataSet become rows of the temporary table,
            // so the column order set in PrepareFunctionsOutputSet has to match the one set in
            // PrepareRTable.
            builder.Text($"INSERT INTO {resultRTable.GetTableName(QueryEnvironment)}").NewLine();

            StartScriptExec(builder);
            LoadLibraries(builder, new[] { "methods" });
            LoadDataFrame(builder);
            EnsureColumnTypes(builder);
            ValueArguments(builder, Parameters.ValueArguments);
            UserScript(builder, Parameters.Script);
            // All functions append to one R script, so each block can see variables left by the
            // shared user script and by earlier functions.
            foreach (RScriptFunctionParameters functionParameters in Parameters.FunctionParameters)
            {
                CalculateRFunction(builder, functionParameters);
            }
            PrepareFunctionsOutputSet(builder);
            EndScriptExec(builder);

            // Comes after the closing quote of @script; its text starts with a comma to continue
            // the EXEC argument list.
            AddFunctionModelParams(builder);

            // If Parameters.ResultTable is null this emits nothing, including the DROP of the
            // temporary table.
            UpdateResultTable(builder, resultRTable);

            return builder.ToString();
        }

        private string BuildModelGenerationScript(RScriptBuilderParameters builderParameters, RScriptModelParameters modelParameters)
        {
            if (builderParameters == null)
            {
                throw new ArgumentNullException(nameof(builderParameters));
            }
            if (modelParameters == null)
            {
                throw new ArgumentNullException(nameof(modelParameters));
            }

            RTextBuilder builder = new RTextBuilder(QueryEnvironment, builderParameters.AddComments);

            // The declared variable receives the serialized model through the OUTPUT parameter and
            // is later written into the models table by CreateModelUpdate.
            var modelVariableDef = CreateVariableDefinition(modelParameters.VariableName, ModelType);
            builder.Sql(modelVariableDef).NewLine();

            StartScriptExec(builder);
            LoadLibraries(builder, new[] { "methods" });
            LoadDataFrame(builder);
            EnsureColumnTypes(builder);
            ValueArguments(builder, Parameters.ValueArguments);
            UserScript(builder, Parameters.Script);
            // Serialization is the last R step, so the object it captures is the one left after
            // the user script has run.
            var serializedModelVariable = SerializeModel(builder, modelParameters.VariableName);
            EndScriptExec(builder);

            AddOutputModelParams(builder, serializedModelVariable, modelParameters);

            builder.NewLine();
            CreateModelUpdate(builder, modelParameters);

            return builder.ToString();
        }

        private void AddModelSelects(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // Only functions with a ModelId get a declared variable, named from ModelVariableName
            // plus "_binary", e.g. "fit" gives @fit_binary.
            var modelParameters = Parameters.FunctionParameters.Where(item => item.ModelId != null);
            var modelSelects = modelParameters.Select(item => new { item, modelSelect = CreateModelSelect(item.ModelId.Value, item.ModelVariableName) });
            // Each statement has the form DECLARE @fit_binary varbinary(max) = (subquery);, where
            // the subquery reads the model's Data column.
            var variableDefs = modelSelects
                .Select(selected => new { selected, definition = CreateVariableDefinition(BinaryModelName(selected.item.ModelVariableName), ModelType) })
                .Select(defined => SqlExtensions.Math(defined.definition, SqlOperator.Equal, SqlOperator.LeftBracket, defined.selected.modelSelect, SqlOperator.RightBracket, new SqlDirectExpression(";")));
            foreach (var statement in variableDefs)
            {
                builder.Sql(statement).NewLine();
            }
            builder.NewLine();
        }

        private static SqlDirectExpression CreateVariableDefinition(string modelName, string modelType)
        {
            // Callers pass the bare name; the @ prefix is added only here.
            return new SqlDirectExpression($"DECLARE @{modelName} {modelType}");
        }

        private void AddFunctionModelParams(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // The HashSet collapses functions that share a model variable, so each parameter is
            // declared and passed once.
            var paramsVariables = Parameters.FunctionParameters
                .Where(parameters => parameters.ModelId != null)
                .Select(parameters => $"@{BinaryModelName(parameters.ModelVariableName)}")
                .ToHashSet();
            // With no models, no @params argument is emitted at all and the EXEC ends after
            // @script.
            if (!paramsVariables.Any())
            {
                return;
            }

            var paramsNames = paramsVariables.Select(item => $"{item} {ModelType}");
            // For @a_binary and @b_binary this yields N'@a_binary varbinary(max), @b_binary
            // varbinary(max)'.
            var paramsDefinition = $"N'{String.Join(", ", paramsNames)}'";
            builder.Text(",").NewLine();
            builder.Text($"@params = {paramsDefinition},").NewLine();

            // Each parameter is bound to the outer variable of the same name;
            // sp_execute_external_script exposes it to R without the @, which is the name
            // LoadModel unserializes.
            var paramsList = paramsVariables.Select(item => $"{item} = {item}");
            builder.Text(String.Join($",{RTextBuilder.Symbol.NewLine}", paramsList)).NewLine();
        }

        private void AddOutputModelParams(RTextBuilder builder, string serializedModelVariable, RScriptModelParameters modelParameters)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (modelParameters == null)
            {
                throw new ArgumentNullException(nameof(modelParameters));
            }

            builder.Text(",").NewLine();
            // Declares the R-side variable serialized_X as an OUTPUT parameter, matching the name
            // returned by SerializeModel.
            builder.Text($"@params = N'@{serializedModelVariable} {ModelType} OUTPUT',").NewLine();
            // Binds the R output to the outer @X declared at the top of the script, so after the
            // EXEC that variable holds the model bytes.
            builder.Text($"@{serializedModelVariable} = @{modelParameters.VariableName} OUTPUT").NewLine();
        }

        private void StartScriptExec(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            builder.Text("EXEC sp_execute_external_script").NewLine();
            builder.Text("@language = N'R',").NewLine();
            // The data-frame query is embedded inside an N'...' literal; its result set is what R
            // receives as InputDataSet.
            builder.Text("@input_data_1 = N'").Sql(Parameters.DataFrameSelect, true).Text("',").NewLine();
            // Opens the literal that EndScriptExec closes; every call between the two writes R
            // code, not SQL.
            builder.Text("@script = N'").NewLine();
        }

        private void EndScriptExec(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            // Closes @script without a trailing comma, so any later EXEC argument must begin with
            // ",".
            builder.Text("'");
        }

        private SqlTable PrepareRTable(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            using DisposableValue _ = builder.StartNewBlock("Prepare RTable");
            // The name is generated per database type from the base "rtable" and marked as a local
            // temporary table, visible only to this session.
            string rtableTableName = QueryExtensions.GenerateTableName(Parameters.Connection.DatabaseType, "rtable");
            var rtable = new SqlTable(rtableTableName) { IsLocalTemporaryTable = true };
            // Key column first, then one column per function in FunctionParameters order, the same
            // order as the data.frame built in PrepareFunctionsOutputSet.
            var columns = Parameters.FunctionParameters.Select(item => item.ResultColumn).Prepend(Parameters.KeyColumn).ToArray();
            var resultRTableDefinitionStatement = new SqlCreateTable(rtable, false, columns);
            builder.Sql(resultRTableDefinitionStatement).NewLine();

            // Indexes the key column, which is the column UpdateResultTable joins on.
            string indexName = QueryExtensions.GenerateTableName(Parameters.Connection.DatabaseType, $"{rtableTableName}{"_IdIndex"}");
            var createRindexStatement = new SqlCreateIndex(indexName, rtable, new[] { Parameters.KeyColumn.Name });
            builder.Sql(createRindexStatement).NewLine();

            return rtable;
        }

        private void LoadDataFrame(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            using DisposableValue _ = builder.StartNewBlock("Load input data");
            // InputDataSet is the default R name for the rows of @input_data_1; the user script
            // sees them under DataFrameVariableName.
            builder.Text($"{Parameters.DataFrameVariableName} <- InputDataSet").NewLine();
        }

        private string SerializeModel(RTextBuilder builder, string modelName)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            using DisposableValue _ = builder.StartNewBlock("Serialize model");
            // For model "fit" the R variable is serialized_fit; serialize(x, NULL) returns a raw
            // vector, which maps to varbinary.
            string serializeModelName = $"serialized_{modelName}";
            builder.Text($"{serializeModelName} <- serialize({modelName}, NULL)").NewLine();

            return serializeModelName;
        }

        private void CalculateRFunction(RTextBuilder builder, RScriptFunctionParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            using DisposableValue _ = builder.StartNewBlock($"{"Calculate R function"}: {parameters.ResultColumn.Name}");
            // Unserializing before the function's own script lets that script use the model under
            // ModelVariableName.
            if (parameters.HasModel)
            {
                LoadModel(builder, parameters.ModelVariableName);
            }
            ValueArguments(builder, parameters.ValueArguments);
            UserScript(builder, parameters.Script);
            // PrepareFunctionsOutputSet calls the same helper, so the variable assigned here is
            // the one listed in the output data.frame.
            string resultVariable = UniqueFunctionVariable(parameters);
            builder.Text(resultVariable).Text(" <- ").Text(parameters.ResultVariable.Id);
            ConvertResultType(builder, resultVariable, parameters.ResultTypes);
        }

        private void LoadModel(RTextBuilder builder, string variable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (string.IsNullOrEmpty(variable))
            {
                throw new ArgumentNullException(nameof(variable));
            }

            using DisposableValue _ = builder.StartNewBlock("Load model");
            // For "fit" this writes fit <- unserialize(fit_binary), reading the parameter passed
            // in by AddFunctionModelParams.
            builder.Text($"{variable} <- unserialize({BinaryModelName(variable)})").NewLine();
        }

        private static string BinaryModelName(string modelVariable)
        {
            return $"{modelVariable}_binary";
        }

        private void PrepareFunctionsOutputSet(RTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // Lists the per-function result variables in FunctionParameters order, after the key
            // column in the data.frame.
            var resultVars = String.Join(", ", Parameters.FunctionParameters.Select(UniqueFunctionVariable));
            // For key "Id" and result columns "A" and "B" the joined text is Id", "A", "B, which
            // the quotes on the names line complete to c("Id", "A", "B").
            var columnNames = String.Join("\", \"", Parameters.FunctionParameters.Select(item => item.ResultColumn.Name).Prepend(Parameters.KeyColumn.Name));
            // The first column is the key taken from the input frame through the key column's
            // AliasPrefix, so each result row carries its key.
            builder.Text($"OutputDataSet <- data.frame({Parameters.DataFrameVariableName}${Parameters.KeyColumn.AliasPrefix}, {resultVars})").NewLine();
            builder.Text($"names(OutputDataSet) <- c(\"{columnNames}\");").NewLine();
        }

        private void UpdateResultTable(RTextBuilder builder, SqlTable rtable)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (rtable == null)
            {
                throw new ArgumentNullException(nameof(rtable));
            }

            if (Parameters.ResultTable == null)
            {
                return;
            }

            // Each result column of the result table is set from the temporary-table column with
            // the same name.
            var setters = Parameters.FunctionParameters
                .Select(item => new { item, column = rtable.CreateColumn(item.ResultColumn.Name) })
                .Select(a => Pair.Create(a.item.ResultColumn, (ISqlExpression)a.column));
            // The temporary table's key column is typed as Int for the join condition.
            var rtableKeyIdColumn = rtable.CreateColumn(Parameters.KeyColumn.Name, MetadataType.Int);
            // An inner join limits the update to result rows whose key appears in the R output.
            var joins = new[]
            {
                SqlJoin.Inner(rtable,
                              SqlExtensions.Math(Parameters.KeyColumn, SqlOperator.Equal, rtableKeyIdColumn.Expression))
            };
            SqlUpdate updateStatement = new SqlUpdate(Parameters.ResultTable, setters, joins);
            builder.Sql(updateStatement).NewLine();
            // Dropped only after the update has read from it.
            builder.Sql(new SqlDropTable(rtable));
        }

        private static SqlSelect CreateModelSelect(ObjectId modelId, string modelVariableName)
        {
            if (string.IsNullOrEmpty(modelVariableName))
            {
                throw new ArgumentNullException(nameof(modelVariableName));
            }

            // Builds SELECT TOP 1 Data FROM the models table WHERE Id equals the model id, aliased
            // with the model variable name.
            RModelsTable models = new RModelsTable();
            var conditions = new ISqlOperand[]
            {
                models.Id.Expression, SqlExtensions.OpEqual, new SqlConstant(modelId.Id)
            };
            SqlSelect modelSelect = new SqlSelect(models.Table, new[] { models.Data.Expression }, null, null, conditions, null,
                                                  null) { TopRecordsCount = 1 };
            ((SqlBaseQuery)modelSelect).AliasPrefix = modelVariableName;
            return modelSelect;
        }

        private static void CreateModelUpdate(RTextBuilder builder, RScriptModelParameters parameters)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The variable holds the serialized model filled by the EXEC's OUTPUT parameter.
            RModelsTable models = new RModelsTable();
            SqlVariable variable = new SqlVariable(parameters.VariableName);
            var modelColumns = TypedExpression.Expressions<SqlColumn>(models.Id, models.Name, models.Data,
                                                                      models.FromDate, models.ToDate,
                                                                      models.GenerationTime, models.GenerationUser);
            // Values follow the column order above: id, name, model bytes, range start, range end,
            // generation time and user.
            SqlInsert insertStatement = new SqlInsert(models.Table, modelColumns)
                                        {
                                            Values =
                                            {
                                                new SqlConstant(parameters.ModelId.Id),
                                                new SqlConstant(parameters.ModelId.Name),
                                                variable.AsSqlExpression(),
                                                new SqlConstant(DbType.DateTime2, parameters.DateTimeRange.Left),
                                                new SqlConstant(DbType.DateTime2, parameters.DateTimeRange.Right),
                                                new SqlConstant(parameters.GenerationTime),
                                                new SqlConstant(parameters.UserName)
                                            }
                                        };

            // Deleting by the same Id before inserting replaces any existing row; if none exists
            // the delete affects nothing and the insert creates it.
            var deleteConditions = new ISqlOperand[]
            {
                models.Id.Expression, SqlExtensions.OpEqual, new SqlConstant(parameters.ModelId.Id)
            };
            SqlDelete deleteStatement = new SqlDelete(models.Table, deleteConditions);

            // The transaction keeps the delete and insert together, so other sessions do not see
            // the model row missing between them.
            builder.Text("BEGIN TRAN").NewLine().NewLine();
            builder.Sql(deleteStatement).NewLine();
            builder.Sql(insertStatement).NewLine().NewLine();
            builder.Text("COMMIT TRAN").NewLine();
        }
    }
}
