/*
 * Stores translation tables as documents backed by database tables. It extends the DB mapping
 * builder with attributes for the table kind and its database names, and marks the mapping as a
 * translation table on insert. It copies rows into a copy's tables, in the storage database only
 * for static tables and always in the publish database. It also builds schema updates for the base
 * table plus one per-locale table for each supported locale after the first, when the table is
 * localizable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class TranslationTableBuilder : DBMappingDocumentBuilder
    {
        public override List<DocumentAttribute> GetAttributes(IIdentifiable document, LocaleCollection supportedLocales)
        {
            List<DocumentAttribute> attributes = base.GetAttributes(document, supportedLocales);

            var table = (TranslationTable)document;
            attributes.Add(new DocumentAttribute("TranslationTableType", table.TableKind.ToString()));
            attributes.Add(new DocumentAttribute("TableName", table.DBName));
            // Localized names are added only when the table is localizable and more than one
            // locale is supported. Each supported locale, including the first, then contributes
            // another TableName attribute.
            if (supportedLocales != null && table.IsLocalizable && supportedLocales.Count > 1)
            {
                attributes.AddRange(supportedLocales.Select(locale => new DocumentAttribute("TableName", StorageSchemaDefinition.GetLocalizedTranslationTableDbName(table.DBName, locale))));
            }

            return attributes;
        }

        public override void InsertOuterDocument(List<IIdentifiable> documents, IIdentifiable currentDocument, IDocumentStorage storage)
        {
            base.InsertOuterDocument(documents, currentDocument, storage);
            var table = (TranslationTable)currentDocument;
            // Flags the mapping as a translation table after the base builder has inserted the
            // outer document.
            table.DBMapping.IsTT = true;
        }

        // Creates copies of the storage and published databases local tables and tt tables
        public override void CopyData(IIdentifiable originalDocument, IIdentifiable copyDocument, IDocumentStorage storage, ConnectionInformation publishDbConnection, DataDefs.AuthenticationCore.User user)
        {
            base.CopyData(originalDocument, copyDocument, storage, publishDbConnection, user);
            var originalTable = (TranslationTable)originalDocument;
            var copyTable = (TranslationTable)copyDocument;
            // we only need to copy the storage database, if the table is static
            if (originalTable.TableKind == ETranslationTableKind.Static)
            {
                using (IDbConnection storageConnection = ConnectionManager.GetDBConnection(storage.ConnectionInformation))
                {
                    ConnectionManager.OpenConnection(storageConnection, storage.ConnectionInformation);
                    // Creating the copy's schema and copying its rows share one transaction, so a
                    // failure in either step rolls back both.
                    IDbTransaction transaction = storageConnection.BeginTransaction();
                    try
                    {
                        LocaleCollection supportedLocales = storage.LoadOrCreateDocument<ConfigurationSettings>().SupportedLanguages;
                        // Checking the copy as a new document (OldDoc null) yields the updates
                        // that create its tables before any rows are inserted. Updates are then
                        // applied as an administrator.
                        CheckResponse resp = storage.CheckDocumentBeforeSave(copyTable, new CheckDocumentAdditionParameters { Locales = supportedLocales, OldDoc = null, Information = storage.ConnectionInformation });
                        TableUpdaterUtil.UpdateTables(resp.Updates, storage.ConnectionInformation, transaction, storage, new AdministratorUser());
                        // Copies every row of the original table into the copy with an INSERT …
                        // SELECT *, so both tables must have compatible columns.
                        SQLQueryExecutor.ExecuteNonQuery(storage.ConnectionInformation, new Insert(copyTable.DBName, new Select(originalTable.DBName, SQLConstant.STAR)), storageConnection, transaction);
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            // The publish database copy runs for every table kind. It only inserts rows, so the
            // copy's table must already exist there.
            using (IDbConnection publishConnection = ConnectionManager.GetDBConnection(publishDbConnection))
            {
                ConnectionManager.OpenConnection(publishConnection, publishDbConnection);
                IDbTransaction transaction = publishConnection.BeginTransaction();
                try
                {
                    SQLQueryExecutor.ExecuteNonQuery(publishDbConnection, new Insert(copyTable.DBName, new Select(originalTable.DBName, SQLConstant.STAR)), publishConnection, transaction);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, LocaleCollection supportedLocales, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            TranslationTable newTable = newDocument as TranslationTable;
            TranslationTable oldTable = oldDocument as TranslationTable;
            // Only the new document is required; a null old table means the table is new and the
            // updater creates it rather than altering it.
            if (newTable == null)
            {
                throw new ArgumentException("newDocument");
            }
            TranslationTableUpdater updater = new TranslationTableUpdater();
            IDataAccessService engineService = GlobalServiceProvider.GetService<IDataAccessService>();

            // Index names are taken from the parameters when supplied. Otherwise they are read
            // from the connection once and reused for every locale updater.
            var indexCollection = cdap.IndexCollection ?? ConnectionManager.GetAllIndexName(connection);

            updater.CreateUpdater(newTable, oldTable, engineService, connection, indexCollection, cdap);
            var response = new CheckResponse();
            response.SetTableUpdates(updater);

            if (supportedLocales != null && newTable.IsLocalizable && supportedLocales.Count > 1)
            {
                // Index 0 is skipped because the first locale is served by the base table built
                // above. For example, with locales en, de and fr, the response holds updates for
                // the base table plus the de and fr tables.
                for (int i = 1; i < supportedLocales.Count; i++)
                {
                    string locale = supportedLocales[i];
                    string newTableDbName = StorageSchemaDefinition.GetLocalizedTranslationTableDbName(newTable.DBName, locale);
                    // Deep clones let each locale get its own DBName without renaming the caller's
                    // table.
                    TranslationTable newLocaleTable = newTable.DeepClone<TranslationTable>();
                    newLocaleTable.DBName = newTableDbName;
                    TranslationTable oldLocaleTable = null;
                    if (oldTable != null)
                    {
                        string oldTableDbName = StorageSchemaDefinition.GetLocalizedTranslationTableDbName(oldTable.DBName, locale);
                        oldLocaleTable = oldTable.DeepClone<TranslationTable>();
                        oldLocaleTable.DBName = oldTableDbName;
                    }
                    TranslationTableUpdater localeUpdater = new TranslationTableUpdater();
                    localeUpdater.CreateUpdater(newLocaleTable, oldLocaleTable, engineService, connection, indexCollection, cdap);
                    response.SetTableUpdates(localeUpdater);
                }
            }
            return response;
        }
    }
}
