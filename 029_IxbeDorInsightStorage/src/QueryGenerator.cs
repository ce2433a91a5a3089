/*
 * Regenerates stored SQL query descriptions for every record document and dynamic translation
 * table, then builds and saves a row-mapper assembly, doing that work on a background task.
 * Generate is the entry point: it cancels and waits out any earlier run, then starts GenerateSync
 * with the shared cancellation token, so at most one run started through Generate is active at a
 * time. GenerateSync checks the token between steps and simply returns when asked to stop.
 * GenerateRecordQueries handles a single document and is also callable directly; it merges fresh
 * queries into the document's description and saves the document only when the merge reports a
 * change.
 */
namespace IxbeDor.Insight.Storage
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
    using IxbeDor.Insight.DataDefs.GeneratedClasses;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;
    using IxbeDor.Insight.Storage.ExternalData;
    using log4net;

    public class QueryGenerator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(QueryGenerator));
        
        /// <summary>
        /// Single shared instance; Generate locks on it, so concurrent callers run one after
        /// another.
        /// </summary>
        private static readonly QueryGenerator _instance = new QueryGenerator();

        private System.Threading.Tasks.Task _task;

        private static CancellationToken _token;

        /// <summary>
        /// The token source and its token are static and replaced together after a cancellation,
        /// because a cancelled source cannot be reset; tasks started afterwards get the new,
        /// uncancelled token.
        /// </summary>
        private static CancellationTokenSource _tokenSource;

        static QueryGenerator()
        {
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
        }

        public static QueryGenerator Instance
        {
            get
            {
                return _instance;
            }
        }
        
        public void Generate(IIdentifiable doc, IDocumentStorage storage)
        {
            lock (this)
            {
                var timer = Stopwatch.StartNew();
                    
                if (_task == null)
                {
                    // On the first call there is no earlier run to cancel.
                    this._task = System.Threading.Tasks.Task.Factory.StartNew(() => GenerateSync(doc, storage, _token), _token);
                }
                else
                {
                    // A task that is running or still waiting to start is stopped and awaited
                    // before the token is replaced.
                    if (!_task.IsCompleted)
                    {
                        // Cancelling makes a running GenerateSync return at its next token check;
                        // a task that has not started yet is cancelled outright.
                        _tokenSource.Cancel();    
                        try
                        {
                            _task.Wait();
                        }
                        catch (AggregateException ex)
                        {
                            // Waiting on a task cancelled before it started throws an
                            // AggregateException holding a TaskCanceledException, which is
                            // expected here; any other failure escapes Generate.
                            if (!(ex.InnerException is TaskCanceledException))
                            {
                                throw;
                            }
                        }
                        _tokenSource = new CancellationTokenSource();
                        _token = _tokenSource.Token;
                    }

                    // Started after the token swap, so the new run is not cancelled straight away.
                    _task = System.Threading.Tasks.Task.Factory.StartNew(() => GenerateSync(doc, storage, _token), _token);
                }

                // The timing covers only the cancel-and-start work, not the generation, which
                // continues in the background.
                var time = timer.Elapsed;
                timer.Stop();
                _logger.Debug("Query and code generation started " + time);
            }
        }

        /// <summary>
        /// On cancellation, work already done stays in place, such as documents already saved, and
        /// the remaining steps, including the assembly, are skipped.
        /// </summary>
        public void GenerateSync(IIdentifiable doc, IDocumentStorage storage, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var timer = Stopwatch.StartNew();
            _logger.Debug("========= Start generate record query and assembly");
            var records = storage.GetAllDocuments<RecordDocument>();
            foreach (var record in records)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Errors for a single record are caught and logged inside GenerateRecordQueries,
                // so one bad record does not stop the loop.
                GenerateRecordQueries(record, storage);
            }

            var translationTables = storage.GetAllDocuments<TranslationTable>();
            foreach (var table in translationTables)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Only dynamic tables get queries; every other kind is skipped.
                if (table.TableKind == ETranslationTableKind.Dynamic)
                {
                    GenerateRecordQueries(table, storage);
                }
            }

            try
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var builder = new RowDataMappersBuilder(storage);
                // The mapper assembly is built from the record documents alone; translation tables
                // are not passed in.
                builder.GenerateRecordMapper(records, null);
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var dataAssembly = builder.CreateAssembly();
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Reached only when no cancellation arrived while the assembly was being built.
                GeneratedAssembly.SaveAssembly(storage, GeneratedAssembly.DatabaseMapper, dataAssembly);
            }
            catch (Exception ex)
            {
                // Failures in building or saving the assembly are logged, not thrown, so the
                // closing timing message is still written.
                _logger.Error("Can`t generate db to record code.", ex);
            }

            var time = timer.Elapsed;
            timer.Stop();
            _logger.Debug("========= Generate query and assembly " + time);
        }

        /// <summary>
        /// As below, with the mapper built against the given on-demand tables (the data load's).
        /// </summary>
        public static DataRowMapper GenerateRecordQueries(IDBMappingDocument record, IDocumentStorage storage, ConnectionInformation information, bool save, IOnDemandTables tables)
        {
            return GenerateRecordQueries(record, storage, information, save, true, tables);
        }

        /// <summary>
        /// Returns the mapper, or null when anything fails, with the failure logged rather than
        /// thrown. With save false, the merged description changes only the in-memory document.
        /// </summary>
        public static DataRowMapper GenerateRecordQueries(IDBMappingDocument record, IDocumentStorage storage, ConnectionInformation information = null, bool save = true, bool withInsert = true, IOnDemandTables tables = null)
        { 
            try
            {
            if (information == null)
            {
                // Without explicit connection information, the mapping's base connection is used;
                // if that is absent, information stays null and is passed on as null.
                var dataSource = record.DBMapping.GetBaseConnection();
                if (dataSource != null)
                {
                    information = dataSource.Connection;
                }
            }

            var mapper = DataRowMapper.Create(record, storage, information, tables);

            var descr = record.DBMapping.QueryDescription;
            if (descr != null)
            {
                var queryDescript = mapper.Helper.CreateQueries(mapper, descr.PartDescriptions, record.DBName, record.StoreDataToDatabase, withInsert);
                
                // Merge reports whether the description changed; only then, and only when save is
                // true, is the document stored under an administrator identity.
                if (descr.Merge(queryDescript.PartDescriptions) && save)
                {
                    storage.SaveDocument(record, new AdministratorUser());
                }
            }

                return  mapper;
            }
            catch (Exception ex)
            {
                _logger.Error( string.Format("Can`t generate query for document {0}", record.Name), ex);
            }

            return null;
        }
    }
}
