/*
 * Reads the rows of a translation table, and of each of its localized tables, out of the database
 * into in-memory elements, then drops each table it has read. The caller supplies a connection and
 * transaction, and every existence check, read and drop runs on them. Update runs the base class's
 * ProcessTT for each container in turn. GetElements overrides the base hook that supplies a
 * table's rows for one locale.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DatabaseUpdater.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public class DataBaseEncapsulateTTElementsScript : EncapsulateTranslationTableElementsScript
    {
        public DataBaseEncapsulateTTElementsScript(List<string> customLocales, ConnectionInformation connectionInformation, IDbTransaction transaction)
            : base(customLocales)
        {
            _connectionInformation = connectionInformation;
            _transaction = transaction;
        }

        private readonly ConnectionInformation _connectionInformation;
        private readonly IDbTransaction _transaction;

        /// <summary>
        /// A failure on one container is logged and the loop goes on to the next. The same list
        /// comes back, so any changes are those made to the containers in place.
        /// </summary>
        public List<XMLContainer> Update(List<XMLContainer> translationTables)
        {
            foreach (var tt in translationTables)
            {
                try
                {
                    ProcessTT(tt);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error while process tt '" + tt.Container.Name + "'", ex);
                }
            }
            return translationTables;
        }

        protected override List<TranslationTableElement> GetElements(string locale, string dbName, DimensionItemCollection attributes)
        {
            // A null or empty locale means the default table; any other locale maps to that
            // table's localized name.
            string tableName = string.IsNullOrEmpty(locale) ? dbName : StorageSchemaDefinition.GetLocalizedTranslationTableDbName(dbName, locale);
            var ttElements = new List<TranslationTableElement>();
            try
            {
                // If the table does not exist, an empty list is returned and nothing is dropped.
                if (ConnectionManager.IsTableExist(_connectionInformation, tableName, _transaction))
                {
                    // Columns are selected in the order of attributes, so reader column i always
                    // matches attributes[i] in the loop below.
                    using (ReaderWrapper dr = SqlQueryExecutor.ExecuteReader(_connectionInformation, new SqlSelect(tableName, attributes.Select(item => item.DBName).ToArray()), _transaction, null))
                    {
                        while (dr.Read())
                        {
                            TranslationTableElement element = new TranslationTableElement();
                            ttElements.Add(element);
                            for (int i = 0; i < attributes.Count; i++)
                            {
                                // Each value is stored under the attribute's Id and converted to
                                // that attribute's type.
                                element[attributes[i].Id] = TypeConversion.CastObjectToAdapterType(dr.GetValue(i), attributes[i].Type);
                            }
                        }
                    }
                    // The drop comes only after the reader is disposed and every row has been
                    // copied into ttElements.
                    SqlQueryExecutor.ExecuteNonQuery(_connectionInformation, new SqlDropTable(tableName), _transaction, null);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged. An error on the default rows is passed on, so no partial rows
                // go into the document; a locale's error keeps the rows read so far, as the default
                // table is dropped by then. The drop is skipped if the error happens before it.
                _logger.Error("Could not read translation table elements.", ex);
                if (string.IsNullOrEmpty(locale))
                    throw;
            }
            return ttElements;
        }
    }
}
