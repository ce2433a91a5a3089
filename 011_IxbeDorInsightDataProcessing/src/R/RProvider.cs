using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.R
{
    /// <summary>
    /// Owns the R server environment built from settings and passes it to every script builder
    /// factory it creates.
    /// </summary>
    public sealed class RProvider : IDisposable
    {
        private RProvider(ISettingsManager settingsManager)
        {
            RServerEnvironment = Insight.DataProcessing.R.RServerEnvironment.Create(settingsManager);
        }

        private RServerEnvironment RServerEnvironment { get; }

        public static RProvider Create(ISettingsManager settingsManager)
        {
            return new RProvider(settingsManager);
        }

        public string BuildRModelScript(Project project, RModel model, DateTimeRange dateTimeRange)
        {
            VerifyModel(model);

            var parameters = CreateReaderParameters(project, model, dateTimeRange);

            var recordDocument = CreateRecordDocumentRepresentation(model);

            var reader = new RecordQueryBuilder(project, parameters, recordDocument);
            // Here the data frame select is only composed as query text by RecordQueryBuilder.
            // GenerateRModel, by contrast, prepares the data through RecordResultReader inside an
            // execution context.
            var dataFrameSelect = reader.BuildRDataFrameSelect();

            var parametersR = RScriptParametersBuilder.CreateRModelGenerationParameters(project, model, dataFrameSelect,
                parameters.ConnectionInformation, dateTimeRange, DateTime.Now, null);

            var factory = CreateFactory(parametersR);
            var builder = factory.CreateBuilder();

            // The returned script hides sensitive data and includes comments. No model files are
            // attached and output logging is off.
            var builderParameters = RScriptBuilderParameters.Create(hideSensitiveData: true, addComments: true,
                modelFiles: null, logToOutput: false);

            var result = builder.Build(builderParameters);

            // Main and cleanup scripts are joined with blank lines into one text.
            return result.Join();
        }

        public void GenerateRModel(Project project, RModel model, DateTimeRange dateTimeRange,
            DateTime generationTime, string userName, LogWriter log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Beyond the null checks above, VerifyModel requires at least one root source and one
            // dimension.
            VerifyModel(model);

            var connection = project.DeployConnection.ConnectionInfo;

            using (log.StartStopwatch($"RModel \"{model.Name}\" generation"))
            using (var context = new RecordResultReader.ExecutionContext(connection, project.FilePathSettings, log))
            {
                var parameters = CreateReaderParameters(project, model, dateTimeRange);
                var recordDocument = CreateRecordDocumentRepresentation(model);

                var reader = new RecordResultReader(new ServiceContainer(), log);
                // Data preparation and the later executor share the same execution context, so the
                // prepared data and the script run through one deploy context.
                var dataFrameSelect = reader.PrepareRData(project, parameters, recordDocument, context);

                var parametersR = RScriptParametersBuilder.CreateRModelGenerationParameters(project, model, dataFrameSelect,
                    connection, dateTimeRange, generationTime, userName);

                var factory = CreateFactory(parametersR);
                var builder = factory.CreateBuilder();
                var executor = builder.CreateExecutor(context.DeployContext);

                executor.Execute(builder, log);
            }
        }

        private static void VerifyModel(RModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Sources are checked before dimensions, so a model lacking both reports the missing
            // sources.
            if (!model.DBMapping.RootSources.Any())
            {
                throw new DataProcessingException("Model has no sources", true);
            }
            if (!model.Dimensions().Any())
            {
                throw new DataProcessingException("Model has no dimensions", true);
            }
        }

        public void CalculateRFunctions(Project project, SqlTable dataTable, string keyColumnDbName,
            IEnumerable<RFunctionMapping> functionMappings, IConnectionContext connectionContext = null, LogWriter log = null)
        {
            using (log.StartStopwatch("RFunctions calculation"))
            {
                // The builder can return several parameter sets. Each gets its own factory,
                // builder and executor, and they run one after another on the same connection
                // context, which may be null.
                var parameters = RScriptParametersBuilder.CreateRFunctionCalculationParameters(project, dataTable, keyColumnDbName,
                        functionMappings);

                foreach (var scriptParameters in parameters)
                {
                    var factory = CreateFactory(scriptParameters);
                    var builder = factory.CreateBuilder();
                    var executor = builder.CreateExecutor(connectionContext);

                    executor.Execute(builder, log);
                }
            }
        }

        private RScriptBuilderFactory CreateFactory(RScriptParameters parameters)
        {
            return RScriptBuilderFactory.CreateFactory(parameters, RServerEnvironment);
        }

        private static RecordDocument CreateRecordDocumentRepresentation(RModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Only the model's mapping, items, identity and descriptive fields carry over. Direct
            // query, storage settings, clustered index, index rebuild and overwrite-by-record-time
            // are fixed off or null.
            return new RecordDocument()
            {
                DBMapping = model.DBMapping,
                Id = model.Id,
                IsDirectQuery = false,
                Items = model.Items,
                Name = model.Name,
                DocumentDescription = model.DocumentDescription,
                LastModificationDate = model.LastModificationDate,
                StorageSettings = null,
                OverwriteByRecordTimeOnly = false,
                OwnerId = model.OwnerId,
                ParentId = model.ParentId,
                RebuildIndexes = false,
                TimeDimensionId = model.TimeDimensionId,
                UseClusteredIndex = false,
            };
        }

        private static ReaderParameters CreateReaderParameters(Project project, RModel model, DateTimeRange dateTimeRange)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var modelId = model.ObjectId();
            // Each dimension becomes a ColumnAggregation on the model id, using the dimension's
            // key as the column and the number Indexed pairs with it as Index.
            var dimensionSeries = model
                .Dimensions()
                .Indexed()
                .Select(dimension => new ColumnAggregation(modelId, dimension.Key.Key)
                {
                    Index = dimension.Value,
                });

            // Reads use global temporary tables, and single-query optimization is disabled for
            // model data.
            return new ReaderParameters(project.SourceId, default, null)
            {
                ObjectId = modelId,
                TimeInterval = dateTimeRange.ToInterval(),
                Series = dimensionSeries.ToReadOnlyList(),
                UseGlobalTemporaryTables = true,
                SingleQueryOptimizationMode = SingleQueryOptimizationMode.None,
            };
        }

        public static RFunctionMappingsWithDocument<T> GetModifiedDocument<T>(Project project, T document)
            where T : IDBMappingDocument
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Documents without R functions are rejected before extraction, so callers need to
            // check HasRFunctions first.
            if (!document.HasRFunctions())
            {
                throw new ArgumentException($"Document {document.Id} has no RFunctions", nameof(document));
            }

            var extractResult = RFunctionMappingExtractor.ExtractMappings(project, document);
            // The extractor returns the mappings together with the rewritten document, and both
            // are unpacked into the result wrapper.
            var (rFunctionMappings, resultDocument) = extractResult;

            return new RFunctionMappingsWithDocument<T>(rFunctionMappings, resultDocument);
        }

        public void Dispose()
        {
            RServerEnvironment?.Dispose();
        }

        public sealed class RFunctionMappingsWithDocument<T> where T : IDBMappingDocument
        {
            public RFunctionMappingsWithDocument(IEnumerable<RFunctionMapping> functionCalls, T document)
            {
                if (document == null)
                {
                    throw new ArgumentNullException(nameof(document));
                }

                // The document must be non-null, but functionCalls is passed to ToReadOnlyList
                // unchecked.
                RFunctionMappings = functionCalls.ToReadOnlyList();
                Document = document;
            }

            public IReadOnlyCollection<RFunctionMapping> RFunctionMappings { get; }

            public T Document { get; }
        }
    }
}
