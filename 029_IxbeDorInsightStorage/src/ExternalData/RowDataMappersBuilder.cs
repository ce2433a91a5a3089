/*
 * Turns database-mapping documents into generated C# row-mapper classes, compiles them into
 * in-memory assemblies and wraps the result in RowDataMappers. AddRowMapper and
 * GenerateRecordMapper build up generated sources in _rowMapperGenClasses and mapper definitions
 * in _mappersDefinitions. One builder instance can therefore gather many records before
 * CreateMappers, GetOrGenerateMapper or CreateAssembly compiles them together. CreateRowMapper
 * instead compiles a single mapper on its own without touching that gathered state. Compilations
 * report their sources through the GeneratedClassCreated event, and CreateMappers reuses
 * assemblies through a static cache shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration;
using IxbeDor.Insight.DataDefs.WSDataSourceProvider;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class RowDataMappersBuilder
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RowDataMappersBuilder));
        /// <summary>
        /// Compiled assemblies keyed by GetSourcesCodeHash of their source set; being static,
        /// entries are shared by every builder, and the shown code only ever adds to it.
        /// </summary>
        private static readonly Dictionary<int, Assembly> _assemblyCache = new Dictionary<int, Assembly>();
        public event TestExecutionDelegate GeneratedClassCreated;

        private readonly IDocumentStorage _repository;
        /// <summary>
        /// Explicit mappers passed to RowDataMappers; filled by AddRowMapper for each queued
        /// record.
        /// </summary>
        private readonly List<DataRowMapper> _mappersDefinitions = new List<DataRowMapper>();
        /// <summary>
        /// Pairs of file name (First) and C# source (Second): record mapper classes, web-service
        /// data-source assembly sources and web-service access code, all compiled together.
        /// </summary>
        private readonly List<Pair<string, string>> _rowMapperGenClasses = new List<Pair<string, string>>();
        /// <summary>
        /// Ids of web-service data sources whose assembly source is already queued, so each is
        /// added once per builder even when several records use it.
        /// </summary>
        private readonly HashSet<Guid> _connections = new HashSet<Guid>();

        public RowDataMappersBuilder(IDocumentStorage repository)
        {
            _repository = repository;
        }

        public RowDataMappers CreateMappers()
        {
            // Compiles every queued source through the cache; elapsed time is reported as 0 in
            // both outcomes, and on failure the event carries the exception before it is rethrown.
            var sources = new List<string>(_rowMapperGenClasses.Select(pair => pair.Second));
            try
            {
                var rowDataMappers = new RowDataMappers(LoadAssembly(sources), _mappersDefinitions);
                FireGeneratedClass(sources, null, 0);
                return rowDataMappers;
            }
            catch (Exception ex)
            {
                FireGeneratedClass(sources, ex, 0);
                throw;
            }
        }

        private Assembly LoadAssembly(IEnumerable<string> sources)
        {
            // Duplicates are removed before hashing and compiling, keeping first-appearance order,
            // so a source queued twice yields one class.
            var sourcesList = sources.Distinct().ToList();
            var hashCode = GetSourcesCodeHash(sourcesList);
            // A hit skips compilation and returns the assembly built earlier for the same hash,
            // possibly by another builder instance.
            if (!_assemblyCache.ContainsKey(hashCode))
            {
                var assembly = Assembly.Load(ModuleGenerator.CreateAssembly(sourcesList));
                _assemblyCache.Add(hashCode, assembly);
            }
            return _assemblyCache[hashCode];
        }

        private int GetSourcesCodeHash(IEnumerable<string> sources)
        {
            var hashCode = 0;
            foreach (var source in sources)
            {
                // Order-dependent mix of shift and XOR: for sources A then B the value goes 0,
                // h(A), then (h(A)<<1)^h(B), so swapping them gives a different key, and an empty
                // list gives 0.
                hashCode <<= 1;
                hashCode ^= source.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// Writes each non-empty source to dirPath/DatabaseMapperGeneratedClasses/&lt;First&gt;.cs,
        /// creating the folder when missing; any failure is logged and swallowed, so files written
        /// before it remain.
        /// </summary>
        public void WriteClasses(string dirPath)
        {
            try
            {
                var dataPath = Path.Combine(dirPath, "DatabaseMapperGeneratedClasses");
                var dirInfo = new DirectoryInfo(dataPath);
                if (!dirInfo.Exists)
                    dirInfo.Create();
                foreach (var pair in _rowMapperGenClasses)
                {
                    if (string.IsNullOrEmpty(pair.Second))
                        continue;
                    // Overwrites an existing file with the same name.
                    using (var f = new StreamWriter(string.Format(@"{0}\{1}.cs", dataPath, pair.First)))
                    {
                        f.Write(pair.Second);
                        f.Flush();
                        f.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Couldn't save generated files", ex);
            }
        }

        /// <summary>
        /// Compiles only this record's generated mapper class, not the queued sources, and bypasses
        /// the assembly cache, so each call loads a new assembly.
        /// </summary>
        public BaseEventMapperGeneratedClass CreateRowMapper(IDBMappingDocument definition)
        {
            var codeGenerator = new BaseCodeGenerator(DataRowMapper.Create(definition, _repository, definition.DBMapping.GetBaseConnection().Connection), _repository, definition.DBMapping);
            var mapperDefinition = new GeneratedRowMapperDefinition(codeGenerator.Mapper);
            var generationClasses = new List<string>();
            // DateTime ticks are 100 ns units; the elapsed value covers generation, compilation
            // and loading.
            var startTicks = DateTime.Now.Ticks;
            RowDataMappers mappers;
            try
            {
                var rowMapperGenClass = codeGenerator.GenerateDataRowMapperClass(mapperDefinition);
                generationClasses.Add(rowMapperGenClass);
                var assembly = ModuleGenerator.CreateAssembly(generationClasses);
                mappers = new RowDataMappers(Assembly.Load(assembly), new[] { mapperDefinition.ExplicitMapper });
                FireGeneratedClass(generationClasses, null, DateTime.Now.Ticks - startTicks);
            }
            catch (Exception ex)
            {
                FireGeneratedClass(generationClasses, ex, DateTime.Now.Ticks - startTicks);
                throw;
            }
            BaseEventMapperGeneratedClass explicitMapper;
            // Looks the mapper up by the record's document id; if the compiled assembly does not
            // yield it, the record name is logged and an ApplicationException is thrown.
            if (mappers.TryGetMapperByIdealId(mapperDefinition.ExplicitMapper.DocumentId, out explicitMapper))
                return explicitMapper;
            _logger.ErrorFormat("Can't create BaseEventMapperGeneratedClass for record {0}",
                mapperDefinition.ExplicitMapper.DocumentName);
            throw new ApplicationException("Can't create BaseEventMapperGeneratedClass");
        }

        private void FireGeneratedClass(IEnumerable<string> sources, Exception e, long time)
        {
            // With no subscribers nothing is raised; otherwise one event per source, all sharing
            // the same exception and time.
            if (GeneratedClassCreated == null) return;
            foreach (var source in sources)
                GeneratedClassCreated(new GeneratedClassCreatedExecutionArgs("ClassGenerated", e, time, source));
        }

        /// <summary>
        /// Queues the record's mapper class and, for each web-service data source in its first root
        /// source tree, that source's assembly source (once per data-source id) plus generated
        /// access code. Without a base connection the mapper is created with a null connection.
        /// Failures are logged and rethrown, and entries added before the failure stay queued.
        /// </summary>
        public void AddRowMapper(GeneratedRowMapperDefinition mapperDefinition,
            IDBMappingDocument definition)
        {
            try
            {
                var baseConnection = definition.DBMapping.GetBaseConnection();
                var codeGenerator = new BaseCodeGenerator(DataRowMapper.Create(definition, _repository, baseConnection != null ? baseConnection.Connection : null), _repository, definition.DBMapping);
                _mappersDefinitions.Add(mapperDefinition.ExplicitMapper);
                var rowMapperGenClass = codeGenerator.GenerateDataRowMapperClass(mapperDefinition);
                // Prefix is document name, id and a trailing dot; for name Orders and id G the
                // provider receives "Orders.G.".
                var fileName = MappingGenerationNamesProvider.GetGeneratedFileName(
                    mapperDefinition.ExplicitMapper.DocumentName + "." + mapperDefinition.ExplicitMapper.DocumentId + ".",
                    typeof(BaseEventMapperGeneratedClass));
                _rowMapperGenClasses.Add(new Pair<string, string>(fileName, rowMapperGenClass));
                // Visits RootSources[0] and its JoinedSources through RootAsEnumerable;
                // GenerateRecordMapper only calls this when RootSources is non-empty.
                foreach (var source in definition.DBMapping.RootSources[0].RootAsEnumerable(item => item.JoinedSources, true))
                {
                    var dataSource = source.GetDataSource();
                    if (dataSource == null || !dataSource.IsWS) continue;
                    if (!_connections.Contains(dataSource.Id))
                    {
                        _rowMapperGenClasses.Add(new Pair<string, string>(dataSource.Name, dataSource.AssemblyData));
                        _connections.Add(dataSource.Id);
                    }
                    // List.Find yields null when no table group contains this source, and that
                    // null is passed on to the generator.
                    var table = mapperDefinition.ExplicitMapper.TableGroups.Find(group => group.Tables.Contains(source));
                    var codes = new WSCodeGenerator().GenerateCode(source, dataSource.Assembly, mapperDefinition, table);
                    // Keyed by document name plus source alias or name, and added for every
                    // web-service source visited, unlike the data-source assembly above.
                    _rowMapperGenClasses.Add(new Pair<string, string>(mapperDefinition.ExplicitMapper.DocumentName + source.AliasOrName, codes));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Queues mappers for all given documents, then compiles everything queued so far,
        /// including classes from earlier calls, without the assembly cache.
        /// </summary>
        public RowDataMappers GetOrGenerateMapper(IDBMappingDocument[] events)
        {
            GenerateRecordMapper(events);
            return new RowDataMappers(Assembly.Load(CreateAssembly()), _mappersDefinitions);
        }

        /// <summary>
        /// The mappers of one record.
        /// </summary>
        public RowDataMappers GetOrGenerateMapper(RecordDocument record)
        {
            return GetOrGenerateMapper(new[] { record });
        }


        /// <summary>
        /// For each document, uses the caller's mapper when the dictionary holds its id, otherwise
        /// creates one, logging and skipping the document if that fails. Documents with no root
        /// sources get no class or definition. AddRowMapper failures become warnings and the loop
        /// moves on, so one bad record does not stop the rest; skipped documents miss the closing
        /// debug line.
        /// </summary>
        public void GenerateRecordMapper(IDBMappingDocument[] events, Dictionary<Guid, DataRowMapper> mappers = null)
        {
            foreach (var document in events)
            {
                _logger.DebugFormat("Start generate mapper for '{0}' record", document.Name);
                DataRowMapper mapper;
                if (mappers != null && mappers.ContainsKey(document.Id))
                    mapper = mappers[document.Id];
                else
                {
                    try
                    {
                        var baseConnection = document.DBMapping.GetBaseConnection();
                        mapper = DataRowMapper.Create(document, _repository, baseConnection != null ? baseConnection.Connection : null);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(string.Format("Can`t generate mapper for '{0}' record", document.Name), ex);
                        continue;
                    }
                }
                var generationDefinition = CreateGenerationDefinition(mapper);
                if (generationDefinition.ExplicitMapper.Mapping.RootSources.Count > 0)
                    try
                    {
                        AddRowMapper(generationDefinition, document);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(string.Format("Can`t generate mapper for '{0}' record", generationDefinition.ExplicitMapper.DocumentName), ex);
                        continue;
                    }
                _logger.DebugFormat("End generate mapper for '{0}' record", document.Name);
            }
            _logger.Info("DB to Record mapper generated");
        }

        private GeneratedRowMapperDefinition CreateGenerationDefinition(DataRowMapper rowMapper)
        {
            return new GeneratedRowMapperDefinition(rowMapper);
        }

        public byte[] CreateAssembly()
        {
            // Unlike LoadAssembly, duplicates are kept and no cache is consulted; returns raw
            // assembly bytes for the caller to load.
            return ModuleGenerator.CreateAssembly(new List<string>(_rowMapperGenClasses.Select(pair => pair.Second)));
        }
    }
}
