/*
 * Checks the database names declared by record, metric, process, forecast metric, process metric
 * and translation table documents from a publish cache, and produces a lazy stream of problem
 * descriptions. Validate passes each document type in turn to CheckDbEntity. CheckDbEntity checks
 * every table name for presence, the 30-character limit and uniqueness, then checks each column's
 * name and id within that table. Table names are collected in the instance-level _tableNames set,
 * so uniqueness spans all document types, while column names and ids are tracked per table. Each
 * problem is also written to the log before it is yielded.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using log4net;
using System.Linq;

namespace WcfDataService.Code
{
    /// <summary>
    ///     Validates that all the table names and column names meet the following criteria
    ///     1) Maximum length of 30 characters ( Oracle database restriction)
    ///     2) All table names are unique
    ///     3) All the column names in a table are unique
    ///     4) All the column ids in a table are unique
    /// </summary>
    internal class DBNameValidationAction : IValidationAction
    {
        /// <summary>
        /// Holds every table name accepted so far and is never cleared, so it spans all document
        /// types in a Validate pass and every later pass on the same instance. The first document
        /// with a given name is registered here, and only later ones are reported as duplicates.
        /// </summary>
        public HashSet<string> _tableNames = new HashSet<string>();

        private static readonly ILog log = LogManager.GetLogger(typeof(DBNameValidationAction));

        #region Implementation of IValidationAction

        /// <summary>
        ///     validates dbnames for all database tables. reports errors and warnings when they are not fit required criteria
        /// </summary>
        /// <param name="publishCache">the publish cache containing all tables to check</param>
        /// <returns>collection of errors and warnings</returns>
        public IEnumerable<ProblemDescription> Validate(IDocumentStorage publishCache)
        {
            // Validate is an iterator, so no document is read until the result is enumerated. The
            // order of these blocks decides which document is reported for a duplicate table name:
            // if a record and a process are both named ORDERS, only the process is flagged.
            foreach (var record in CheckDbEntity("record",
                                 publishCache.GetAllDocuments<RecordDocument>())) yield return record;

            foreach (var metric in CheckDbEntity("metric",
                                 publishCache.GetAllDocuments<MetricPool>())) yield return metric;

            foreach (var process in CheckDbEntity("process",
                                 publishCache.GetAllDocuments<Process>())) yield return process;

            foreach (var forecast in CheckDbEntity("ForecastMetric",
                                 publishCache.GetAllDocuments<ForecastMetric>())) yield return forecast;

            foreach (var processMetric in CheckDbEntity("ProcessMetric",
                                 publishCache.GetAllDocuments<ProcessMetric>())) yield return processMetric;

            foreach (var translationTable in CheckDbEntity("translation table",
                                 publishCache.GetAllDocuments<TranslationTable>())) yield return translationTable;
        }

        /// <summary>
        /// Yields the problems for one document type; documentType only labels the messages. Each
        /// document is checked in a fixed order: missing table name, length, duplicate table name,
        /// then for each field a missing or too long column name, a duplicate column name and a
        /// duplicate column id.
        /// </summary>
        private IEnumerable<ProblemDescription> CheckDbEntity(string documentType,
                                                                     IEnumerable<IDBTable> documents)
        {
            // Reuses the sequence when it is already an IList of IDBTable, and otherwise
            // materializes it so the documents are enumerated once.
            var listDocs = documents as IList<IDBTable> ?? documents.ToList();

            foreach (var document in listDocs)
            {
                DocumentDescriptor descriptor = GetDescriptor(document);

                if (string.IsNullOrEmpty(document.TableName))
                {
                    var problemMessage = string.Format("Table name is missing.\nPlease check '{0}' {1} document.",
                                                        GetDocumentName(document), documentType);
                    log.Error(problemMessage);
                    string message = string.Format("Table name is missing.");
                    yield return new ProblemDescription(message, problemMessage, EProblemLevel.Error)
                                     {
                                         Solution = "Enter DBName.",
                                         Descriptor = descriptor
                                     };
                    // A document without a table name skips every remaining check, including its
                    // fields, and its name never enters _tableNames.
                    continue;
                }

                if (!CheckDbName(document.TableName))
                {
                    var problemMessage = string.Format("Too long table name '{0}'.\nPlease check '{1}' {2} document.",
                                                        document.TableName, GetDocumentName(document), documentType);
                    // This is logged as a warning but reported at Error level; a too long name
                    // still goes on to the duplicate check and the field checks.
                    log.Warn(problemMessage);
                    string message = string.Format("Too long table name '{0}'.", document.TableName);
                    yield return new ProblemDescription(message, problemMessage, EProblemLevel.Error)
                                     {
                                         Solution = "Change DBName to shorter one.",
                                         Descriptor = descriptor
                                     };
                }

                // HashSet uses the default ordinal, case-sensitive string comparison, so ORDERS
                // and Orders count as different tables.
                if (_tableNames.Contains(document.TableName))
                {
                    var problemMessage = string.Format("Duplicate table name '{0}'.\nPlease check '{1}' {2} document.",
                                                        document.TableName, GetDocumentName(document), documentType);
                    log.Warn(problemMessage);
                    string message = string.Format("Duplicate table name '{0}'.", document.TableName);
                    yield return new ProblemDescription(message, problemMessage, EProblemLevel.Error)
                                     {
                                         Solution = "Change DBName.",
                                         Descriptor = descriptor
                                     };
                }
                else
                {
                    _tableNames.Add(document.TableName);
                }

                // These sets are created fresh for each table, so the same column name or id in
                // two different tables is not reported.
                var fieldsDbName = new HashSet<string>();
                var fieldsGuid = new HashSet<string>();
                foreach (IDBField field in document.Fields)
                {
                    // CheckDbName reads Length, so a null column name is reported as missing
                    // before the length check.
                    if (field.DBName == null)
                    {
                        var problemMessage = string.Format("Column name is missing.\nPlease check '{0}' {1} document.",
                                                           GetDocumentName(document), documentType);
                        log.Error(problemMessage);
                        string message = string.Format("Column name is missing.");
                        yield return new ProblemDescription(message, problemMessage, EProblemLevel.Error)
                                         {
                                             Solution = "Enter DBName.",
                                             Descriptor = descriptor
                                         };
                    }
                    else if (!CheckDbName(field.DBName))
                    {
                        var problemMessage = string.Format("Too long column name '{0}'.\nPlease check '{1}' {2} document.",
                                                           field.DBName, GetDocumentName(document), documentType);
                        log.Warn(problemMessage);
                        string message = string.Format("Too long column name '{0}'.", field.DBName);
                        yield return new ProblemDescription(message, problemMessage, EProblemLevel.Error)
                                         {
                                             Solution = "Change DBName to shorter one.",
                                             Descriptor = descriptor
                                         };
                    }
                    // A null DBName also reaches this check. HashSet accepts null, so the first
                    // null is stored, and a second null column in the same table is reported as a
                    // duplicate as well as missing.
                    if (fieldsDbName.Contains(field.DBName))
                    {
                        var problemMessage = string.Format("Duplicate column name '{0}'.\nPlease check '{1}' {2} document.",
                                                           field.DBName, GetDocumentName(document), documentType);
                        log.Warn(problemMessage);
                        string message = string.Format("Duplicate column name '{0}'.", field.DBName);
                        yield return new ProblemDescription(message, problemMessage, EProblemLevel.Error)
                                         {
                                             Solution = "Change DBName.",
                                             Descriptor = descriptor
                                         };
                    }
                    else
                    {
                        fieldsDbName.Add(field.DBName);
                    }

                    // A clashing id is reported only as a Warning, while every name problem is
                    // reported at Error level.
                    if (fieldsGuid.Contains(field.Id))
                    {
                        var problemMessage = string.Format("Duplicate column id '{0}'.\nPlease check '{1}' {2} document.",
                                                           field.Id, GetDocumentName(document), documentType);
                        log.Warn(problemMessage);
                        string message = string.Format("Duplicate column id '{0}'.", field.Id);
                        yield return new ProblemDescription(message, problemMessage, EProblemLevel.Warning)
                                         {
                                             Solution = "Change id.",
                                             Descriptor = descriptor
                                         };
                    }
                    else
                    {
                        fieldsGuid.Add(field.Id);
                    }
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Uses the document's Name when it implements IIdentifiable, and otherwise falls back to
        /// its table name, which may then be null or empty in the missing-name message.
        /// </summary>
        private static string GetDocumentName(IDBTable documents)
        {
            var identifiable = documents as IIdentifiable;
            if (identifiable != null)
            {
                return identifiable.Name;
            }
            return documents.TableName;
        }

        private static DocumentDescriptor GetDescriptor(IDBTable document)
        {
            var identifiableDocument = document as IIdentifiable;
            if (identifiableDocument != null)
            {
                return new DocumentDescriptor(identifiableDocument.Id, DocumentHandler.GetCategory(identifiableDocument),
                                              identifiableDocument.Name, false);
            }
            // Documents that are not IIdentifiable get no descriptor, so their problems carry a
            // null Descriptor.
            return null;
        }

        /// <summary>
        /// Returns true for names of up to 30 characters, so a 30-character name passes and a
        /// 31-character name fails. Callers must rule out null first, because reading Length on
        /// null throws.
        /// </summary>
        private bool CheckDbName(string name)
        {
            if (name.Length > 30)
                return false;
            return true;
        }

        #endregion

    }
}
