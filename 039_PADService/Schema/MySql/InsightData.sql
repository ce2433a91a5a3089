-- InsightData database of the capture listener (039 PADService), MySQL/MariaDB form.
-- In production the analytics solution creates these tables; the listener only reads their
-- layout (InsightDataDB.Writer asks the database for each table's columns and fills every column
-- whose name matches a member of the objects it writes: Batch, Session2, Session, Document2,
-- Document, Field2, Page2, Page ...). The columns here are the ones the listener reads by name or
-- that match those members. Names with spaces are quoted as MySQL quotes them.

CREATE TABLE IF NOT EXISTS `ListenerInfo` (
  `Machine` VARCHAR(255) NOT NULL, `LastRun` DATETIME(3) NULL, `Url` VARCHAR(999) NULL,
  `Status` INT NULL, `Turf` VARCHAR(999) NULL, `Version` VARCHAR(255) NULL,
  `ProxyMode` TINYINT(1) NULL, `IsInProxyMode` TINYINT(1) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `StationInfo` (
  `Machine` VARCHAR(255) NULL, `Site` VARCHAR(255) NULL, `KCVersion` VARCHAR(255) NULL,
  `KTMVersion` VARCHAR(255) NULL, `WFAVersion` VARCHAR(255) NULL, `IPAddress` VARCHAR(255) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `FieldDictionary` (
  `FieldName` VARCHAR(255) NULL, `TableName` VARCHAR(255) NULL, `FieldType` VARCHAR(50) NULL,
  `MakeSecure` TINYINT(1) NULL, `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `Special Fields` (`Vendor` VARCHAR(255) NULL);
CREATE TABLE IF NOT EXISTS `Ingestion Field Name` (`Name` VARCHAR(255) NULL);
CREATE TABLE IF NOT EXISTS `ExecutionPlanInfo` (`State` VARCHAR(50) NULL);
CREATE TABLE IF NOT EXISTS `VolumeLicTrendingProjStartDate` (`Start Date` DATETIME(3) NULL);

CREATE TABLE IF NOT EXISTS `ModuleOrder` (
  `ModuleName` VARCHAR(255) NULL, `Order` INT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `BCModuleOrder` (
  `BatchClassName` VARCHAR(255) NULL, `ModuleName` VARCHAR(255) NULL, `ModuleOrder` INT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `BatchClass` (
  `BatchClassName` VARCHAR(255) NULL, `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `ModuleWithBatchClass_01` (
  `ModuleName` VARCHAR(255) NULL, `BatchClassName` VARCHAR(255) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `Operator` (
  `__ItemId` VARCHAR(255) NULL, `__Name` VARCHAR(255) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `ModuleOperator` (
  `ModuleName` VARCHAR(255) NULL, `Operator` VARCHAR(255) NULL, `SiteName` VARCHAR(255) NULL,
  `UserName` VARCHAR(255) NULL, `StationId` VARCHAR(255) NULL, `SiteID` INT NULL, `StartTime` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `FinishedBatch` (
  `BatchGuid` VARCHAR(99) NULL, `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `SessionEvent` (`SessionID` VARCHAR(99) NULL, `Time` DATETIME(3) NULL);

CREATE TABLE IF NOT EXISTS `ProcessingTimeModuleVersion` (
  `ModuleVersion` VARCHAR(255) NULL, `Module` VARCHAR(255) NULL, `Version` VARCHAR(255) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `PublishDocumentClassField` (
  `PublishGuid` CHAR(36) NULL, `BatchClassName` VARCHAR(255) NULL, `DocumentClass` VARCHAR(255) NULL,
  `Field` VARCHAR(255) NULL, `WFAOnBatchDelete` TINYINT(1) NULL, `ReceivedTime` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `BatchClassDetails` (
  `BCName` VARCHAR(255) NULL, `ChildName` VARCHAR(255) NULL, `ChildType` INT NULL, `PublishDate` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `Station License` (
  `ID` INT NULL, `LicenseName` VARCHAR(255) NULL, `SerialNumber` VARCHAR(255) NULL, `ServerName` VARCHAR(255) NULL,
  `ReceivedDate` DATETIME(3) NULL, `Available` BIGINT NULL, `Maximum` BIGINT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `Volume License` (
  `ID` INT NULL, `LicenseName` VARCHAR(255) NULL, `SerialNumber` VARCHAR(255) NULL, `ServerName` VARCHAR(255) NULL,
  `ReceivedDate` DATETIME(3) NULL, `Remaining` BIGINT NULL, `FullCount` BIGINT NULL,
  `ExpirationDate` DATETIME(3) NULL, `RenewalDate` DATETIME(3) NULL, `LicensePeriods` INT NULL, `VolumeLicenseType` INT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `Volume License Stat History` (
  `ID` INT NULL, `LicenseName` VARCHAR(255) NULL, `SerialNumber` VARCHAR(255) NULL, `ServerName` VARCHAR(255) NULL,
  `ReceivedDate` DATETIME(3) NULL, `Remaining` BIGINT NULL, `MaxAvailable` BIGINT NULL,
  `CombinedUsage` BIGINT NULL, `Adjusment` BIGINT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `Volume License Stat Predictive` (
  `ID` INT NULL, `LicenseName` VARCHAR(255) NULL, `SerialNumber` VARCHAR(255) NULL, `ServerName` VARCHAR(255) NULL,
  `ReceivedDate` DATETIME(3) NULL, `Remaining` BIGINT NULL, `MaxAvailable` BIGINT NULL,
  `CombinedUsage` BIGINT NULL, `Adjusment` BIGINT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

-- Batch level: one row per session (HistoryOf...), the newest state per batch (LastVersionOfBatch)
-- and the batches still in work (InstantQueue, read by the API's GetBatchInfo).
CREATE TABLE IF NOT EXISTS `HistoryOfBatch` (
  `SessionID` VARCHAR(99) NULL, `BatchGuid` VARCHAR(99) NULL, `BatchName` VARCHAR(255) NULL,
  `BatchClassName` VARCHAR(255) NULL, `BatchReferenceId` VARCHAR(255) NULL, `ExternalBatchId` VARCHAR(255) NULL,
  `SessionNumber` INT NULL, `ModuleName` VARCHAR(255) NULL, `ModuleUniqueId` VARCHAR(255) NULL,
  `Operator` VARCHAR(255) NULL, `StationId` VARCHAR(255) NULL, `MachineName` VARCHAR(255) NULL,
  `SiteName` VARCHAR(255) NULL, `SiteId` INT NULL, `SessionStartTime` DATETIME(3) NULL,
  `SessionEndTime` DATETIME(3) NULL, `ReceivedTime` DATETIME(3) NULL, `State` VARCHAR(50) NULL,
  `NextState` VARCHAR(50) NULL, `NextQueue` VARCHAR(255) NULL, `Priority` INT NULL, `PriorityPrevious` INT NULL,
  `DocumentCount` INT NULL, `PageCount` INT NULL, `FieldCount` INT NULL, `FieldsChanged` INT NULL,
  `ProcessingSeconds` BIGINT NULL, `WaitingSeconds` BIGINT NULL, `FinishTime` DATETIME(3) NULL,
  `DayOfWeek` INT NULL, `HourOfDay` INT NULL, `IsRejected` TINYINT(1) NULL, `IsDeleted` TINYINT(1) NULL,
  `IsReleased` TINYINT(1) NULL, `ParentBatchGuid` VARCHAR(99) NULL, `CentralBatchId` INT NULL,
  `ErrorMessage` VARCHAR(999) NULL, `BatchCreated` INT NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);
CREATE TABLE IF NOT EXISTS `HistoryOfBatchTimeout` LIKE `HistoryOfBatch`;
CREATE TABLE IF NOT EXISTS `LastVersionOfBatch` LIKE `HistoryOfBatch`;

CREATE TABLE IF NOT EXISTS `InstantQueue` (
  `ExternalBatchId` VARCHAR(255) NULL, `BatchGuid` VARCHAR(99) NULL, `BatchName` VARCHAR(255) NULL,
  `NextState` VARCHAR(50) NULL, `NextQueue` VARCHAR(255) NULL, `Priority` INT NULL,
  `SiteName` VARCHAR(255) NULL, `SiteId` INT NULL, `BatchClassName` VARCHAR(255) NULL,
  `ModuleName` VARCHAR(255) NULL, `ReceivedTime` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);

CREATE TABLE IF NOT EXISTS `HistoryOfDocument` (
  `SessionID` VARCHAR(99) NULL, `BatchGuid` VARCHAR(99) NULL, `DocumentGuid` VARCHAR(99) NULL,
  `DocNumber` VARCHAR(255) NULL, `OrderNumber` INT NULL, `FormType` VARCHAR(255) NULL, `DocClass` VARCHAR(255) NULL,
  `DocType` VARCHAR(255) NULL, `DocTypePrevious` VARCHAR(255) NULL, `ClassCompressed` VARCHAR(255) NULL,
  `ClassPrevious` VARCHAR(255) NULL, `PageCount` INT NULL, `Rejected` TINYINT(1) NULL, `Note` VARCHAR(999) NULL,
  `Label` VARCHAR(255) NULL, `Vendor` VARCHAR(255) NULL, `FieldsConfidence` DOUBLE NULL, `FieldsChanged` INT NULL,
  `HasBeenClassified` TINYINT(1) NULL, `HasBeenReclassified` TINYINT(1) NULL, `HasBeenRejected` TINYINT(1) NULL,
  `HasBeenChanged` TINYINT(1) NULL, `HasBeenTouched` TINYINT(1) NULL, `HasBeenExported` TINYINT(1) NULL,
  `IsDeleted` TINYINT(1) NULL, `SeparationType` INT NULL, `MergedDocumentGuid` VARCHAR(99) NULL,
  `BatchClassName` VARCHAR(255) NULL, `ModuleName` VARCHAR(255) NULL, `Operator` VARCHAR(255) NULL,
  `SiteName` VARCHAR(255) NULL, `SiteId` INT NULL, `SessionEndTime` DATETIME(3) NULL, `ReceivedTime` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);
CREATE TABLE IF NOT EXISTS `HistoryOfDocumentTimeout` LIKE `HistoryOfDocument`;
CREATE TABLE IF NOT EXISTS `LastVersionOfDocument` LIKE `HistoryOfDocument`;

CREATE TABLE IF NOT EXISTS `HistoryOfField` (
  `SessionID` VARCHAR(99) NULL, `BatchGuid` VARCHAR(99) NULL, `DocumentGuid` VARCHAR(99) NULL,
  `Id` VARCHAR(99) NULL, `FieldName` VARCHAR(255) NULL, `TableName` VARCHAR(255) NULL, `RowNumber` INT NULL,
  `Value` VARCHAR(999) NULL, `ValuePrevious` VARCHAR(999) NULL, `ValuePreviousManual` VARCHAR(999) NULL,
  `Confidence` DOUBLE NULL, `FieldType` VARCHAR(50) NULL, `FolderClass` VARCHAR(255) NULL,
  `DocNumber` VARCHAR(255) NULL, `DocType` VARCHAR(255) NULL, `DocClass` VARCHAR(255) NULL, `DocLabel` VARCHAR(255) NULL,
  `OrderNumber` INT NULL, `HasBeenChanged` TINYINT(1) NULL, `HasBeenDeleted` TINYINT(1) NULL,
  `HasBeenFinished` TINYINT(1) NULL, `HasBeenRecognized` TINYINT(1) NULL, `IsChanged` TINYINT(1) NULL,
  `IsRecognized` TINYINT(1) NULL, `IsValidated` TINYINT(1) NULL, `IsValid` TINYINT(1) NULL,
  `ChangedCharacterCount` INT NULL, `TotalChangedCharacterCount` INT NULL,
  `BatchClassName` VARCHAR(255) NULL, `ModuleName` VARCHAR(255) NULL, `Operator` VARCHAR(255) NULL,
  `StationId` VARCHAR(255) NULL, `SiteName` VARCHAR(255) NULL, `SiteId` INT NULL,
  `EndTime` DATETIME(3) NULL, `ReceivedTime` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);
CREATE TABLE IF NOT EXISTS `HistoryOfFieldTimeout` LIKE `HistoryOfField`;

CREATE TABLE IF NOT EXISTS `HistoryOfPage` (
  `SessionID` VARCHAR(99) NULL, `BatchGuid` VARCHAR(99) NULL, `DocumentGuid` VARCHAR(99) NULL,
  `PageId` VARCHAR(255) NULL, `ImageFile` VARCHAR(999) NULL, `Rejected` TINYINT(1) NULL, `Note` VARCHAR(999) NULL,
  `PageIndex` INT NULL, `PageIndexPrevious` INT NULL, `DocType` VARCHAR(255) NULL, `DocTypePrevious` VARCHAR(255) NULL,
  `DocumentGuidPrevious` VARCHAR(99) NULL, `HasBeenDeleted` TINYINT(1) NULL, `HasBeenSeparated` TINYINT(1) NULL,
  `HasBeenRejected` TINYINT(1) NULL, `HasBeenUnrejected` TINYINT(1) NULL, `IsDeleted` TINYINT(1) NULL,
  `BatchClassName` VARCHAR(255) NULL, `ModuleName` VARCHAR(255) NULL, `Operator` VARCHAR(255) NULL,
  `SiteName` VARCHAR(255) NULL, `SiteId` INT NULL, `SessionEndTime` DATETIME(3) NULL, `ReceivedTime` DATETIME(3) NULL,
  `__IsValidValue` TINYINT(1) NULL, `__BatchId` CHAR(36) NULL);
CREATE TABLE IF NOT EXISTS `HistoryOfPageTimeout` LIKE `HistoryOfPage`;
