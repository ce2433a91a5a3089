/*
 * String constants for table names, column names and fixed values, so other code names these
 * identifiers through these classes instead of literals. RALNETORTable, RALNETORColumn and
 * RALNETORValue cover one set of names in mixed case. KCTable, KCColumn and KCValue hold a second
 * set, in upper case, plus process names. Every member is a const string, so its value is compiled
 * into each caller, and changing one means rebuilding the code that uses it.
 */
using System;

namespace PADService
{
    /// <summary>
    /// Table names; the value, not the constant's name, is what reaches the database, and a few
    /// values differ from their names.
    /// </summary>
    public class RALNETORTable
    {
        public const string StationInfo = "StationInfo";
        public const string FieldDictionary = "FieldDictionary";
        public const string ListenerInfo = "ListenerInfo";
        public const string Operator = "Operator";
        public const string ModuleOrder = "ModuleOrder";

        public const string HistoryOfBatch = "HistoryOfBatch";
        public const string HistoryOfDocument = "HistoryOfDocument";
        public const string HistoryOfField = "HistoryOfField";
        public const string HistoryOfPage =  "HistoryOfPage";

        public const string HistoryOfBatchTimeout = "HistoryOfBatchTimeout";
        public const string HistoryOfDocumentTimeout = "HistoryOfDocumentTimeout";
        public const string HistoryOfFieldTimeout = "HistoryOfFieldTimeout";
        public const string HistoryOfPageTimeout = "HistoryOfPageTimeout";

        public const string LastVersionOfBatch = "LastVersionOfBatch";
        public const string LastVersionOfDocument = "LastVersionOfDocument";
        public const string InstantQueue = "InstantQueue";
        public const string FinishedBatch = "FinishedBatch";
        public const string SessionEvent = "SessionEvent";
        /// <summary>
        /// The value carries an _01 suffix that the constant's name does not.
        /// </summary>
        public const string ModuleWithBatchClass = "ModuleWithBatchClass_01";
        public const string ModuleOperator = "ModuleOperator";
        public const string ModuleTargetTime = "ModuleTargetTime";

        public const string DocumentProcess = "DocumentProcess";
        public const string DocumentProcess_Steps = "DocumentProcess_Steps";

        public const string BatchProcess = "BatchProcess";
        public const string BatchProcess_Steps = "BatchProcess_Steps";
        public const string PublishDocumentClassField = "PublishDocumentClassField";

        public const string ProcessingTimeModuleVersion = "ProcessingTimeModuleVersion";
        public const string BatchClass = "BatchClass";
        /// <summary>
        /// The value contains a space, so SQL that names this table directly has to quote it.
        /// </summary>
        public const string SpecialFields = "Special Fields";

        /// <summary>
        /// The value has a dot, which SQL reads as a name separator unless the name is quoted.
        /// </summary>
        public const string HistoryOfField_Pre20 = "HistoryOfField_Pre2.0";

        public const string ExecutionPlanInfo = "ExecutionPlanInfo";

        public const string tblInstance = "tblInstance";
        public const string tblQueue = "tblQueue";
        public const string tblLock = "tblLock";

        public const string BCModuleOrder = "BCModuleOrder";

        /// <summary>
        /// These four license table names contain spaces, so they too need quoting when written
        /// straight into SQL.
        /// </summary>
        public const string StationLicense = "Station License";
        public const string VolumeLicense = "Volume License";
        public const string VolumeLicenseStatisticHistory = "Volume License Stat History";
        public const string VolumeLicenseStatisticPredict = "Volume License Stat Predictive";
        public const string VolumeLicTrendingProjStartDate = "VolumeLicTrendingProjStartDate";

        public const string BatchClassDetails = "BatchClassDetails";

        public const string IngestionFieldName = "Ingestion Field Name";
        
    }

    /// <summary>
    /// Column names; different constants can share a value, and names with two leading underscores
    /// are used exactly as they stand.
    /// </summary>
    public class RALNETORColumn
    {
        /// <summary>
        /// Same value as BatchClassName below; the constant name BatchClass also appears in
        /// RALNETORTable and KCColumn with different values.
        /// </summary>
        public const string BatchClass = "BatchClassName";
        public const string __IsValidValue = "__IsValidValue";
        public const string __BatchId = "__BatchId";
        public const string __ItemId = "__ItemId";
        public const string __Name = "__Name";
        public const string SessionID = "SessionID";
        public const string ReceivedTime = "ReceivedTime";
        public const string EndTime = "EndTime";
        public const string SessionEndTime = "SessionEndTime";
        public const string BatchGuid = "BatchGuid";
        public const string DocumentGuid = "DocumentGuid";
        public const string SessionNumber = "SessionNumber";
        public const string BatchReferenceId = "BatchReferenceId";
        public const string ModuleName = "ModuleName";
        public const string BatchClassName = "BatchClassName";
        public const string BatchName = "BatchName";
        public const string NextState = "NextState";
        public const string NextQueue = "NextQueue";
        public const string Priority = "Priority";
        public const string SiteName = "SiteName";
        public const string SiteId = "SiteId";
        public const string ExternalBatchId = "ExternalBatchId";
        public const string Vendor = "Vendor";
        public const string FieldName = "FieldName";

        public const string MakeSecure = "MakeSecure";
        public const string Order = "Order";
        public const string Guid = "Guid";
        public const string PublishGuid = "PublishGuid";

        public const string DocumentClass = "DocumentClass";
        public const string Field = "Field";

        // (BC -- SecurityField)
        public const string WFAOnBatchDelete = "WFAOnBatchDelete";

        public const string Machine = "Machine";
        public const string Url = "Url";

        public const string Turf = "Turf";
        public const string LastRun = "LastRun";
        public const string Status = "Status";
        public const string Comment = "Comment";

        // (MO -- ModuleName, Version)
        public const string Version = "Version";

        // (ET -- Running/Gone)
        public const string Time = "Time";

        // (BC, DC)
        public const string Id = "Id";

        // Hash key for sqlite
        public const string HashKey = "HashKey";

        // (BCDC, SC)
        public const string Type = "Type";

        // (SC -- Created)
        public const string Piece = "Piece";

        // BCDC, BCBM --  whole JSON file, SC -- Created Error File Name
        public const string Data = "Data";

        public const string ProxyMode = "ProxyMode";
        public const string IsInProxyMode = "IsInProxyMode";
        public const string Module = "Module";
        public const string ModuleVersion = "ModuleVersion";

        // BCBM -- Cancelled/Completed/Running/Warning
        public const string State = "State";

        // (BC -- publish date, FC -- DC Name)
        public const string PublishDate = "PublishDate";

        /// <summary>
        /// Columns of the rows PublishBatchClassDetails writes, together with PublishDate.
        /// </summary>
        public const string BCName = "BCName";
        public const string ChildName = "ChildName";
        public const string ChildType = "ChildType";
        public const string Name = "Name";
    }

    /// <summary>
    /// Literal values rather than table or column names.
    /// </summary>
    public class RALNETORValue
    {
        public const string Transport = "Transport";
        public const string None = "None";
    }

    /// <summary>
    /// Upper-case table and view names.
    /// </summary>
    public class KCTable
    {
        public const string Processes = "PROCESSES";
        public const string ProcessReplaces = "PROCESSREPLACES";
        public const string Functions = "FUNCTIONS";
        public const string StatsBatch = "STATSBATCH";
        public const string StatsModuleLaunch = "STATSMODULELAUNCH";
        public const string StatsBatchModule = "STATSBATCHMODULE";
        /// <summary>
        /// The value spells STATS where the constant's name has Stat.
        /// </summary>
        public const string ViewStatSession = "VIEWSTATSSESSION";
    }

    /// <summary>
    /// Upper-case column names.
    /// </summary>
    public class KCColumn
    {
        public const string BatchGuid = "BATCHGUID";
        public const string ExternalBatchId = "EXTERNALBATCHID";
        public const string BatchName = "BATCHNAME";
        public const string BatchReferenceId = "BATCHREFERENCEID";
        public const string SessionEndDateTime = "SESSIONENDDATETIME";
        public const string SessionStartDateTime = "SESSIONSTARTDATETIME";
        public const string Priority = "PRIORITY";
        public const string EndDateTime = "ENDDATETIME";
        public const string StartDateTime = "STARTDATETIME";
        public const string BatchClass = "BATCHCLASS";
        public const string PagesScanned = "PAGESSCANNED";
        public const string DocumentsCreated = "DOCUMENTSCREATED";
        public const string ProcessId = "PROCESSID";
        public const string FunctionId = "FUNCTIONID";
        public const string Name = "NAME";
        public const string UniqueId = "UNIQUEID";
        public const string ModuleName = "MODULENAME";
        public const string ModuleUniqueId = "MODULEUNIQUEID";
        public const string ModuleLaunchID = "MODULELAUNCHID";
        public const string Deleted = "DELETED";
        public const string UserId = "USERID";
        public const string UserName = "USERNAME";
        public const string SiteID = "SITEID";
        public const string SiteName = "SITENAME";
        public const string StationID = "STATIONID";
        public const string PublishedBatchDefId = "PUBLISHEDBATCHDEFID";

        // PROCESSREPLACES
        public const string OriginalProcessId = "ORIGINALPROCESSID";
        public const string After = "AFTER";

        // BATCH ORDER
        public const string QryProcessReplacesOrder = "QRYPROCESSREPLACESORDER";
        public const string ReplacesOrder = "REPLACESORDER";
        public const string OrderNumber = "ORDERNUMBER";
        public const string WorkflowAgent = "WORKFLOWAGENT";

        // To detect if Batch is completed
        public const string Orphaned = "ORPHANED";
    }

    /// <summary>
    /// Process names with their spaces and casing, so a plain string comparison against them must
    /// match both exactly.
    /// </summary>
    public class KCValue
    {
        // Processes - Name
        public const string FormIdentification = "Form Identification";
        public const string AutomaticIndex     = "Automatic Index";
        public const string Validation         = "Validation";
    }
}
