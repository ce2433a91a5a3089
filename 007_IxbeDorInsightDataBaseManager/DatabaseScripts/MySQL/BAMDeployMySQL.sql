-- Project data (deploy) database for MySQL/MariaDB, as the deploy update chain expects it before its
-- first step: DBVersion "0". CreateDBFromScript(isMeta: false) runs it in the database itself, then
-- registers the standard table names in INSIGHTTTABLES; DBVersionUpdater.SimpleUpdateDeployBase
-- then runs every step up to DBVersion.DeployDBVersion.
-- Statements end with ";" at the end of a line; <DataBaseName> is the database name.
CREATE TABLE `<DataBaseName>`.`INSIGHTTTABLES` (
  `NAME` VARCHAR(255) NULL
);
CREATE TABLE `<DataBaseName>`.`DatabaseInformation` (
  `Name` VARCHAR(255) NOT NULL PRIMARY KEY,
  `Value` TEXT NULL
);
INSERT INTO `<DataBaseName>`.`DatabaseInformation` (`Name`, `Value`) VALUES ('DBVersion', '0');
INSERT INTO `<DataBaseName>`.`DatabaseInformation` (`Name`, `Value`) VALUES ('DBType', 'DeployDb');
CREATE TABLE `<DataBaseName>`.`TblLock` (
  `Lock` INTEGER NULL,
  `LockHost` VARCHAR(50) NULL,
  `LockDate` DATETIME NULL
);
CREATE TABLE `<DataBaseName>`.`ProcessingMetadata` (
  `BatchId` VARCHAR(40) NULL,
  `Date` DATETIME(3) NULL,
  `ObjectType` VARCHAR(255) NULL,
  `Name` VARCHAR(1000) NULL,
  `Count` BIGINT NULL,
  `ExecutionTime` VARCHAR(50) NULL,
  `RowDeleted` BIGINT NULL,
  `Error` VARCHAR(4000) NULL,
  `From` DATETIME(3) NULL,
  `To` DATETIME(3) NULL,
  `ResultFrom` DATETIME(3) NULL,
  `ResultTo` DATETIME(3) NULL,
  `DeleteFrom` DATETIME(3) NULL,
  `DeleteTo` DATETIME(3) NULL,
  `IncludeRightBorder` TINYINT(1) NULL
);
CREATE TABLE `<DataBaseName>`.`HistoryDate` (
  `ObjectId` VARCHAR(40) NULL,
  `ObjectName` VARCHAR(1000) NULL,
  `HistoryDate` DATETIME NULL
);
CREATE TABLE `<DataBaseName>`.`ReporUserSubscriptions` (
  `ReportId` VARCHAR(40) NULL,
  `UserId` VARCHAR(40) NULL
);
CREATE TABLE `<DataBaseName>`.`ServerLog` (
  `Id` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Pid` VARCHAR(40) NULL,
  `Date` DATETIME(3) NULL,
  `Level` VARCHAR(50) NULL,
  `ShortDescription` TEXT NULL,
  `Description` TEXT NULL,
  `InformationType` VARCHAR(255) NULL,
  `Information` TEXT NULL
);
