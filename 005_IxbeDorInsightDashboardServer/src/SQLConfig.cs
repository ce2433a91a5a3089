/*
 * Builds a job's project-wide state from document storage, all in the constructor: solution
 * configuration, data sources, document descriptors indexed by id and by lowercase name, record
 * documents, row mappers for processed records, data caches, and the latest history time per event
 * and connection. Callers then read this state through read-only dictionaries and properties.
 * History reads go through GetHistoryValue and writes through SaveHistoryData. KeepHistoryDate
 * queues entries that SaveHistoryDateForDontSaveRecord later replays through Utils.FillData. The
 * constructor order matters: Documents must exist before Utils.GetProcessedRecord receives this
 * instance, and RecordById must be filled before LoadDataCaching reads it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Linq;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Storage.ExternalData.QueryOptimization;
using Ixbedor.Insight.DocumentServiceClient;
using RProvider = IxbeDor.Insight.DataProcessing.R.RProvider;

namespace IxbeDor.Insight.DashboardServer
{
    public class SQLConfig : IDocumentLoader, ITenantFolderProvider
    {
        /// <summary>
        /// Set true in the constructor after mappers and caching are set up, even when
        /// LoadDataCaching logged an error, and before history is read, so a history failure does
        /// not change it.
        /// </summary>
        private readonly bool _init;
        private readonly CachedReadersManager _cachedReadersManager = new CachedReadersManager();
        private readonly RowDataMappers _rowMappers;
        /// <summary>
        /// Maps each event id to its connection names and the latest known time for each. The
        /// constructor fills it keeping the maximum per connection, and GetHistoryValue may add
        /// SqlDateTime.MinValue entries.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Dictionary<string, DateTime>> _historyData = new ConcurrentDictionary<Guid, Dictionary<string, DateTime>>();

        /// <summary>
        /// Entries recorded by KeepHistoryDate and replayed by SaveHistoryDateForDontSaveRecord; a
        /// ConcurrentBag keeps no insertion order.
        /// </summary>
        private readonly ConcurrentBag<Tuple<Guid, DateTime?, DateTime, string, LastEventTime>> _historyDate =
            new ConcurrentBag<Tuple<Guid, DateTime?, DateTime, string, LastEventTime>>();
        /// <summary>
        /// Stays true when no DataServiceClient is registered.
        /// </summary>
        private readonly bool _allowFullPath = true;

        private readonly BatchResultsNotificationTool _batchResultsNotificationTool;
        private readonly SchedulerConfiguration _description;

        private IDocumentStorage _storage;
        private readonly ProjectDefinition _project;
        /// <summary>
        /// Captured at the very start of construction, before any document is loaded.
        /// </summary>
        public readonly DateTimeOffset DataloadTime;
        private SolutionConfiguration _configuration;
        private User _user;
        private string _tenantFolder;

        public SQLConfig(IDocumentStorage storage, JobSettings settings,
            ProjectDefinition project, IEnumerable<KeyValuePair<Guid, ExternalProgram>> externalPrograms)
        {

            DataloadTime = DateTimeOffset.Now;
            _storage = storage;
            _project = project;
            ExternalPrograms = externalPrograms.ToReadOnlyDictionary();
            SessionId = settings.SessionId;

            // Tenant folder, notification tool and full-path flag come only from a registered
            // DataServiceClient; without one, _tenantFolder and _batchResultsNotificationTool stay
            // null.
            if (GlobalServiceProvider.TryGetService(out DataServiceClient dsc))
            {
                _batchResultsNotificationTool = new BatchResultsNotificationTool(storage,
                    dsc.GetMailNotificationsSettings());
                _tenantFolder = dsc.GetTenantFolder(project.TenantId);
                _allowFullPath = dsc.IsAllowFullPath();
            }

            _configuration = storage.LoadOrCreateDocument<SolutionConfiguration>();

            _description = 
                _configuration.Scheduler;

            // Keyed by Id; ToDictionary throws if two data sources share an id.
            Connections = _storage.GetAllDocuments<DataSource>().ToDictionary(info => info.Id).AsReadOnly();

            // One descriptor load for these seven document kinds feeds both the name index and the
            // id index.
            var allDescriptorProj = _storage.LoadDescriptors("TranslationTable", "Record", "ExecutionPlan", "MetricPool", "Process", "MetricProcess","MetricOlap");
            DocumentsByName = GetDictionary(allDescriptorProj).AsReadOnly();
            Documents = allDescriptorProj.ToDictionary(identifiable => identifiable.Id).AsReadOnly();

            // Only instances that are RecordDocument go into RecordById; translation tables loaded
            // here are used only for the mapper list below.
            var iidentifiableArray = _storage.GetAllDocuments("Record", "TranslationTable");

            RecordById = iidentifiableArray.Where(identifiable => identifiable is RecordDocument).Cast<RecordDocument>()
                .ToDictionary(record => record.Id).AsReadOnly();

            // Starts empty so Utils.CreateMapper receives an empty array when no record is
            // processed.
            var cnList = new IDBMappingDocument[] { };
            var processedRecordIds = Utils.GetProcessedRecord(Documents, _storage, settings, this).ToHashSet();
            if (processedRecordIds.Count > 0)
                cnList = iidentifiableArray.Where(pair => processedRecordIds.Contains(pair.Id)).Cast<IDBMappingDocument>().ToArray();

            _rowMappers = Utils.CreateMapper(cnList, _storage, settings, _project);

            // Data caching is configured only when at least one record document exists.
            if (RecordById.Count > 0)
                LoadDataCaching();


            _init = true;
            try
            {
                // Merges history items per event and connection, keeping the later time: items
                // giving ("Default", 09:00) and then ("Default", 10:00) for one id leave 10:00.
                var historyItems = GlobalServiceProvider.GetService<IDataLoad>().LoadHistoryData();
                foreach (var historyItem in historyItems)
                {
                    if (!_historyData.ContainsKey(historyItem.Id))
                        _historyData.TryAdd(historyItem.Id, new Dictionary<string, DateTime>());
                    var item = _historyData[historyItem.Id];
                    foreach (var time in historyItem.Times)
                    {
                        if (item.ContainsKey(time.First))
                        {
                            if (item[time.First] < time.Second)
                                item[time.First] = time.Second;
                        }
                        else
                            item.Add(time.First, time.Second);
                    }
                }

            }
            catch (Exception e)
            {
                ServerLoggerWrap.AddToLog(EMessageLevel.Warning, "Cant read history dates.", e);
            }

            // Created last; GetMapperGeneratedClass needs it for documents that use R functions.
            RProvider = RProvider.Create(SettingsManager.Instance);
        }



        /// <summary>
        /// The tenant id is compared case-insensitively, so "T1" matches "t1". The result is
        /// TenantFolder, which is null without a DataServiceClient; any other tenant id throws.
        /// </summary>
        public string GetFolderForTenant(string tenantId)
        {
            if (string.Equals(tenantId, _project.TenantId, StringComparison.InvariantCultureIgnoreCase))
            {
                return TenantFolder;
            }
            else
            {
                throw new Exception(string.Format("Wrong tenant. Expect={0} but passed {1}", _project.TenantId, tenantId));
            }
        }


        public RProvider RProvider { get; }

        public string TenantFolder => _tenantFolder;

        public bool AloowFullPath => _allowFullPath;

        /// <summary>
        /// Keys are lowercase document names; one name can map to several descriptors.
        /// </summary>
        public ReadOnlyDictionary<string, List<DocumentDescriptor>> DocumentsByName { get; }

        /// <summary>
        /// EventIds take priority: if any are given, EventNames are ignored. Unknown ids or names
        /// are skipped. Names are lowercased for the lookup, and a repeated name adds its
        /// descriptors again.
        /// </summary>
        public List<DocumentDescriptor> GetDocuments(JobSettings settings)
        {
            var retVal = new List<DocumentDescriptor>();
            if (settings.EventIds.Count > 0)
            {
                retVal.AddRange(settings.EventIds.Where(id => Documents.ContainsKey(id))
                    .Select(id => Documents[id]));
            }
            else
            {
                foreach (var keyValuePair in settings.EventNames.Where(name => DocumentsByName.ContainsKey(name.ToLower())))
                {
                    retVal.AddRange(DocumentsByName[keyValuePair.ToLower()]);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Groups items by lowercase Name, keeping input order inside each list; "Sales" and
        /// "sales" fall into one group.
        /// </summary>
        private Dictionary<string, List<T>> GetDictionary<T>(IEnumerable<T> items) where T : IIdentifiable
        {
            Dictionary<string, List<T>> itemsByName = new Dictionary<string, List<T>>();

            foreach (var identifiable in items)
            {
                string key = identifiable.Name.ToLower();
                if (!itemsByName.ContainsKey(key))
                    itemsByName.Add(key, new List<T>());
                itemsByName[key].Add(identifiable);
            }

            return itemsByName;
        }

        public Guid SessionId { get; private set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public User User
        {
            get => _user;
            set => _user = value;
        }

        public ReadOnlyDictionary<Guid, DocumentDescriptor> Documents { get; }

        public ReadOnlyDictionary<Guid, DataSource> Connections { get; }

        public SchedulerConfiguration Description => _description;

        public ReadOnlyDictionary<Guid, RecordDocument> RecordById { get; }

        public CachedReadersManager ReadersManager => _cachedReadersManager;

        public RowDataMappers RowMappers => _rowMappers;

        public bool Init => _init;

        public BatchResultsNotificationTool BatchResultsNotificationTool => _batchResultsNotificationTool;

        /// <summary>
        /// Replacing the storage affects LoadDocument, but the dictionaries, mappers and caches
        /// built in the constructor still come from the original storage.
        /// </summary>
        public IDocumentStorage Repository
        {
            get => _storage;
            set => _storage = value;
        }

        /// <summary>
        /// Documents that use R functions are first replaced by RProvider's modified document, and
        /// the mapper is looked up by that document's Id. Returns null when no mapper is registered
        /// for it.
        /// </summary>
        public BaseEventMapperGeneratedClass GetMapperGeneratedClass(IDBMappingDocument realEvent)
        {
            if (realEvent.HasRFunctions())
            {
                var project = new IxbeDor.Insight.DataProcessing.Project(_project, _storage);
                realEvent = RProvider.GetModifiedDocument(project, realEvent).Document;
            }
            if (!RowMappers.TryGetMapperByIdealId(realEvent.Id, out var mapper))
                return null;

            return mapper;
        }

        /// <summary>
        /// Configures the cache manager with every DataCacheAccelerator, then registers a row
        /// mapper for each record used by any cache, and finally initialises the caches. Any
        /// exception is logged as an error and swallowed, leaving whatever was configured before
        /// it.
        /// </summary>
        private void LoadDataCaching()
        {
            try
            {
                var caches = _storage.GetAllDocuments<DataCacheAccelerator>();
                _cachedReadersManager.Configure(caches, _storage);

                var dic = new Dictionary<Guid, DataRowMapper>();

                foreach (var cache in caches)
                {
                    foreach (var @event in cache.UsedInEvents)
                    {
                        if (RecordById.ContainsKey(@event.Id))
                        {
                            // One DataRowMapper per record id, reused when several caches use the
                            // same record; it is built on the record's base connection.
                            if (!dic.ContainsKey(@event.Id))
                                dic.Add(@event.Id, DataRowMapper.Create(RecordById[@event.Id], _storage,
                                    RecordById[@event.Id].DBMapping.GetBaseConnection().Connection));
                            _cachedReadersManager.RegisterExternalMappers(new[] { dic[@event.Id] });
                        }
                    }
                }
                _cachedReadersManager.InitCaches();
            }
            catch (Exception e)
            {
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, Resource.CannotInitializeCach, e));
            }
        }

        public bool HistoryValueExists(Guid eventId, string connection)
        {
            return _historyData.ContainsKey(eventId) && _historyData[eventId].ContainsKey(connection);
        }

        /// <summary>
        /// When no value is stored and currentTime is set, a start time is derived without storing
        /// it. Interval scheduling moves currentTime by the interval, InTime gives one day earlier,
        /// and anything else gives midnight, so 15:30 with no scheduling gives 00:00 of that day.
        /// Only a MinValue currentTime stores and returns SqlDateTime.MinValue.
        /// </summary>
        public DateTime GetHistoryValue(Guid eventId, DateTime currentTime, Scheduling scheduling, string connection = "Default")
        {
            if (!_historyData.ContainsKey(eventId) || !_historyData[eventId].ContainsKey(connection))
            {
                if (currentTime != DateTime.MinValue)
                {
                    if (scheduling != null)
                    {
                        if (scheduling.SheduleType == SchedulingType.Interval)
                            return TimeIntervalUtils.MoveTimeInterval(scheduling.IntervalType, scheduling.IntervalValue,
                                currentTime);
                        if (scheduling.SheduleType == SchedulingType.InTime)
                            return currentTime.AddDays(-1);
                    }

                    return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day);
                }

                if (!_historyData.ContainsKey(eventId))
                {
                    var dic = new Dictionary<string, DateTime> { { connection, SqlDateTime.MinValue.Value } };
                    _historyData.TryAdd(eventId, dic);
                }

                // This branch is reached only when this connection had no entry, so the connection
                // is set to SqlDateTime.MinValue, the earliest value SQL Server's datetime type
                // accepts.
                if (!_historyData[eventId].ContainsKey(connection) ||
                    !_historyData[eventId].ContainsKey("Default"))
                    _historyData[eventId][connection] = SqlDateTime.MinValue.Value;
            }
            return _historyData[eventId][connection];
        }

        /// <summary>
        /// Sends the time to IDataLoad only; _historyData is not updated, so GetHistoryValue on
        /// this instance keeps returning the older value.
        /// </summary>
        public void SaveHistoryData(Guid eventId, string eventName, DateTime value, string connection)
        {
            var historyItem = new HistoryItem(value, eventId, eventName);
            historyItem.Times.Add(new Pair<string, DateTime>(connection, value));
            GlobalServiceProvider.GetService<IDataLoad>().SaveHistoryDate(historyItem);
        }

        public T LoadDocument<T>(Guid id) where T : class, IIdentifiable
        {
            return Repository.LoadDocument<T>(id);
        }

        public SolutionConfiguration GetConfiguration()
        {
            return _configuration;
        }

        /// <summary>
        /// Throws ServerException when no project was supplied.
        /// </summary>
        public ProjectDefinition GetCurrentProject
        {
            get
            {
                if (_project == null)
                    throw new ServerException("Project is not found");
                return _project;
            }
        }

        public string GetCurrentProjectName => GetCurrentProject.Name;

        public ReadOnlyDictionary<Guid, ExternalProgram> ExternalPrograms { get; }

        /// <summary>
        /// Defers the history write; nothing is saved until SaveHistoryDateForDontSaveRecord runs.
        /// </summary>
        public void KeepHistoryDate(Pair<Guid, DateTime?> pair, DateTime second, string connection, LastEventTime saveLastEventTimeAsFrom)
        {
            _historyDate.Add(new Tuple<Guid, DateTime?, DateTime, string, LastEventTime>(pair.First, pair.Second, second,
                connection, saveLastEventTimeAsFrom));
        }

        /// <summary>
        /// Replays every queued entry through Utils.FillData with this instance. The bag is not
        /// cleared, so a second call replays the same entries again.
        /// </summary>
        public void SaveHistoryDateForDontSaveRecord()
        {
            foreach (var tuple in _historyDate)
            {
                Utils.FillData(this, new Pair<Guid, DateTime?>(tuple.Item1, tuple.Item2), tuple.Item3, tuple.Item4, tuple.Item5);
            }
        }
    }
}
