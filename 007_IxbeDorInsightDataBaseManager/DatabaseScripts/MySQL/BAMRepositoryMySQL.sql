-- Project metadata (repository) database for MySQL/MariaDB, as the repository update chain expects it
-- before its first step: DBVersion "0". CreateDBFromScript(isMeta: true) runs it in the database
-- itself, then registers the standard table names in INSIGHTTTABLES; DBVersionUpdater.
-- SimpleUpdateRepositoryBase then runs every step up to DBVersion.RepositoryDBVersion.
-- Statements end with ";" at the end of a line; <DataBaseName> is the database name.
CREATE TABLE `<DataBaseName>`.`INSIGHTTTABLES` (
  `NAME` VARCHAR(255) NULL
);
CREATE TABLE `<DataBaseName>`.`DatabaseInformation` (
  `Name` VARCHAR(255) NOT NULL PRIMARY KEY,
  `Value` TEXT NULL
);
INSERT INTO `<DataBaseName>`.`DatabaseInformation` (`Name`, `Value`) VALUES ('DBVersion', '0');
INSERT INTO `<DataBaseName>`.`DatabaseInformation` (`Name`, `Value`) VALUES ('DBType', 'RepositoryDb');
CREATE TABLE `<DataBaseName>`.`TblLock` (
  `Lock` INTEGER NULL,
  `LockHost` VARCHAR(50) NULL,
  `LockDate` DATETIME NULL
);
CREATE TABLE `<DataBaseName>`.`TBLDOCUMENT` (
  `DOCUMENTID` VARCHAR(40) NOT NULL PRIMARY KEY,
  `DOCUMENTNAME` VARCHAR(255) NULL,
  `DOCUMENTCATEGORY` VARCHAR(255) NULL,
  `DOCUMENTDATA` LONGBLOB NULL,
  `LASTCHANGEDTIME` DATETIME(3) NULL,
  `LASTAUTHORID` VARCHAR(40) NULL,
  `DOCUMENTDESCRIPTION` TEXT NULL,
  `PARENTID` VARCHAR(40) NULL,
  `OWNERID` VARCHAR(40) NULL
);
CREATE INDEX `IX_TBLDOCUMENT_CATEGORY` ON `<DataBaseName>`.`TBLDOCUMENT` (`DOCUMENTCATEGORY`);
CREATE TABLE `<DataBaseName>`.`TBLDOCUMENTATTRIBUTES` (
  `DOCUMENTID` VARCHAR(40) NOT NULL,
  `ATTRIBUTENAME` VARCHAR(255) NULL,
  `ATTRIBUTEVALUE` TEXT NULL,
  `DOCUMENTPART` TEXT NULL
);
CREATE TABLE `<DataBaseName>`.`TBLDOCUMENTREFERENCES` (
  `DOCUMENTID` VARCHAR(40) NOT NULL,
  `USEDINDOCUMENTID` VARCHAR(40) NULL,
  `DOCUMENTPART` TEXT NULL,
  `USINGTYPE` VARCHAR(255) NULL,
  `COMMENT` TEXT NULL
);
CREATE TABLE `<DataBaseName>`.`AUDITDATA` (
  `DATE` DATETIME(3) NULL,
  `USERID` VARCHAR(40) NULL,
  `DOCUMENTCATEGORY` VARCHAR(500) NULL,
  `OPERATIONTYPE` VARCHAR(500) NULL,
  `TRANSACTIONID` VARCHAR(500) NULL,
  `ADDITIONALINFO` VARCHAR(500) NULL,
  `USERNAME` VARCHAR(500) NULL,
  `DOCUMENTNAME` VARCHAR(500) NULL
);
