/*
 * Checks the database naming of documents about to be published and returns the problems as a lazy
 * stream of ProblemDescription items. Validate reads one length limit from the storage and passes
 * it to CheckDbEntity once per document type. CheckDbEntity skips documents marked as not stored
 * to the database. It then checks each table name for presence, length and uniqueness, and each
 * field for column-name length, column-name uniqueness and id uniqueness. Table names are tracked
 * in one set shared across all document types, while column names and ids are tracked per
 * document. Each problem is also written to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.Storage;
using Newtonsoft.Json;

namespace WcfDataService.Code
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Process;
    using IxbeDor.Insight.DBCore;

    internal class DBNameValidationAction : IValidationAction
    {
        /// <summary>
        /// Holds every table name accepted so far. It is shared by all CheckDbEntity calls and is
        /// not cleared in this class, so on a reused instance, names from an earlier Validate still
        /// count as taken. It uses the default ordinal comparer, so "Orders" and "orders" are
        /// distinct.
        /// </summary>
        public HashSet<string> _tableNames = new HashSet<string>();
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(DBNameValidationAction));
        /// <summary>
        /// Predicate to check environment's document set.
        /// Shows errors if environment is broken for publishing.
        /// </summary>
        /// <param name="publishCache">Environment's document set.</param>
        /// <returns>ProblemDescription Enumerable.</returns>
        public IEnumerable<ProblemDescription> Validate(IDocumentStorage publishCache)
        {
            MaxDbNameLength maxDbNameLength = publishCache.GetMaxDbNameLength();

            // The order of these loops matters for duplicates: when a record and a process share a
            // table name, the record claims it and only the process is reported. Nothing runs
            // until the caller enumerates the result.
            foreach (var iter in CheckDbEntity("record", publishCache.GetAllDocuments<RecordDocument>(), maxDbNameLength))
                yield return iter;

            foreach (var iter in CheckDbEntity("metric", publishCache.GetAllDocuments<MetricPool>(), maxDbNameLength))
                yield return iter;

            foreach (var iter in CheckDbEntity("process", publishCache.GetAllDocuments<Process>(), maxDbNameLength))
                yield return iter;

            foreach (var iter in CheckDbEntity("ProcessMetric", publishCache.GetAllDocuments<ProcessMetric>(), maxDbNameLength))
                yield return iter;

            foreach (var iter in CheckDbEntity("translation table", publishCache.GetAllDocuments<TranslationTable>(), maxDbNameLength))
                yield return iter;
        }
        IEnumerable<ProblemDescription> CheckDbEntity(string documentType, IEnumerable<IDBTable> documents, MaxDbNameLength maxDbNameLength)
        {
            // Collects the ids of dimension holders whose StoreDataToDatabase is false, then drops
            // any document whose DocumentId matches one of them. Documents that do not implement
            // IDimensionItemsHolder are always kept. The input sequence is enumerated twice here.
            var nonStoreToDB = documents.OfType<IDimensionItemsHolder>().Where(d => !d.StoreDataToDatabase).Select(d => d.Id).ToHashSet();
            var dbDocuments = documents.Where(d => !nonStoreToDB.Contains(d.DocumentId)).ToList();

            foreach (var iter in dbDocuments)
            {
                var descriptor = GetDescriptor(iter);
                // A missing table name yields one Error and skips the length, duplicate and field
                // checks for that document.
                if (string.IsNullOrEmpty(iter.TableName))
                {
                    string message = string.Format("Table name is missing.\nPlease check '{0}' {1} document.", GetDocumentName(iter), documentType);
                    log.Error(message);
                    string summary = string.Format("Table name is missing.");
                    yield return new ProblemDescription(summary, message, EProblemLevel.Error) { Solution = "Enter DBName.", Descriptor = descriptor };
                }
                else
                {
                    // A too-long name is still checked for duplication, so one name can yield two
                    // problems. It is logged as a warning but reported at Error level.
                    if (!CheckDbName(iter.TableName, maxDbNameLength))
                    {
                        string message = string.Format("Too long table name '{0}'.\nPlease check '{1}' {2} document.", iter.TableName, GetDocumentName(iter), documentType);
                        log.Warn(message);
                        string summary = string.Format("Too long table name '{0}'.", iter.TableName);
                        yield return new ProblemDescription(summary, message, EProblemLevel.Error) { Solution = "Change DBName to shorter one.", Descriptor = descriptor };
                    }
                    // Only later occurrences are flagged: the first document with a given name
                    // adds it to the set and passes.
                    if (_tableNames.Contains(iter.TableName))
                    {
                        string message = string.Format("Duplicate table name '{0}'.\nPlease check '{1}' {2} document.", iter.TableName, GetDocumentName(iter), documentType);
                        log.Warn(message);
                        string summary = string.Format("Duplicate table name '{0}'.", iter.TableName);
                        yield return new ProblemDescription(summary, message, EProblemLevel.Error) { Solution = "Change DBName.", Descriptor = descriptor };
                    }
                    else
                    {
                        _tableNames.Add(iter.TableName);
                    }
                    // These sets are per document: fields with DBNames A, B, A report one
                    // duplicate, on the third field. The same column name in two different
                    // documents is allowed.
                    var columnNames = new HashSet<string>();
                    var columnId = new HashSet<string>();
                    foreach (var f in iter.Fields)
                    {
                        if (!CheckDbName(f.DBName, maxDbNameLength))
                        {
                            string message = string.Format("Too long column name '{0}'.\nPlease check '{1}' {2} document.", f.DBName, GetDocumentName(iter), documentType);
                            log.Warn(message);
                            string summary = string.Format("Too long column name '{0}'.", f.DBName);
                            yield return new ProblemDescription(summary, message, EProblemLevel.Error) { Solution = "Change DBName to shorter one.", Descriptor = descriptor };
                        }
                        if (columnNames.Contains(f.DBName))
                        {
                            string message = string.Format("Duplicate column name '{0}'.\nPlease check '{1}' {2} document.", f.DBName, GetDocumentName(iter), documentType);
                            log.Warn(message);
                            string summary = string.Format("Duplicate column name '{0}'.", f.DBName);
                            yield return new ProblemDescription(summary, message, EProblemLevel.Error) { Solution = "Change DBName.", Descriptor = descriptor };
                        }
                        else
                        {
                            columnNames.Add(f.DBName);
                        }
                        // Duplicate field ids are the only problem in this method reported at Warn
                        // level rather than Error.
                        if (columnId.Contains(f.Id))
                        {
                            string message = string.Format("Duplicate column id '{0}'.\nPlease check '{1}' {2} document.", f.Id, GetDocumentName(iter), documentType);
                            log.Warn(message);
                            string summary = string.Format("Duplicate column id '{0}'.", f.Id);
                            yield return new ProblemDescription(summary, message, EProblemLevel.Warn) { Solution = "Change id.", Descriptor = descriptor };
                        }
                        else
                        {
                            columnId.Add(f.Id);
                        }
                    }
                }
            }
        }




        private static String GetDocumentName(IDBTable documents)
        {
            // Prefers the document's Name for messages, falling back to its table name.
            return documents is IIdentifiable identifiable ? identifiable.Name : documents.TableName;
        }

        private static DocumentDescriptor GetDescriptor(IDBTable document)
        {
            // Documents that are not IIdentifiable get a null descriptor on their problems.
            var identifiable = document as IIdentifiable;
            return identifiable != null
                    ? new DocumentDescriptor(identifiable.Id, DocumentHandler.GetCategory(identifiable), identifiable.Name, false)
                    : null;
        }

        private bool CheckDbName(string name, MaxDbNameLength maxDbNameLength)
        {
            // This should never happen but still making sure.
            if (name == null)
            {
                // A null name counts as failing, so it is reported as a too-long name, with an
                // empty value in the message.
                return false;
            }
            return maxDbNameLength.IsSatisfy(name);
        }
    }
}
