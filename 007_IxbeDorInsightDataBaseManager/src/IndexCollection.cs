/*
 * Caches a database's index metadata as table name, then index name, then IndexItem; it is either
 * built from a reader or started empty, and it answers lookups against that cache. Table keys are
 * lowercased and compared ignoring case, while index and column names inside a table are compared
 * exactly. Beside the real indexes it keeps reserved virtual names per key, which GetIndexName
 * treats as taken when it makes a unique name. All reads and writes go through one static
 * reader-writer lock that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager
{
    public class IndexCollection
    {
        /// <summary>
        /// Because the lock is static, a writer in any instance blocks readers in all instances.
        /// </summary>
        private static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<string, Dictionary<string, IndexItem>> _indexCollection = new Dictionary<string, Dictionary<string, IndexItem>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HashSet<string>> _virtualIndex = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly ConnectionInformation _information;

        public static IndexCollection CreateIndexCollection(ConnectionInformation information, IDataReader dataReader)
        {
            _lock.EnterWriteLock();
            try
            {
                return new IndexCollection(dataReader,information);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Expects one row per index column: index name, column name, table name, index type and
        /// expression in columns 0 to 4. Rows that share an index name build up one IndexItem.
        /// </summary>
        private IndexCollection(IDataReader dataReader, ConnectionInformation information)
        {
            _information = information;
            while (dataReader.Read())
            {
                string indexName = dataReader.GetString(0);
                string columnName = dataReader.GetString(1);
                string tableName = dataReader.GetString(2).ToLower();
                string type = dataReader.GetString(3).ToLower();
                var expression = dataReader.GetValue(4);

                bool isClustered = type.Equals("clustered");
                // The type is already lowercased, so CLUSTERED also matches. The function-based
                // test is a prefix check, so longer type names that start with it still count.
                bool isFuctionBased = type.StartsWith("function-based");
                if (!_indexCollection.ContainsKey(tableName))
                {
                    _indexCollection.Add(tableName, new Dictionary<string, IndexItem>());
                }
                if (!_indexCollection[tableName].ContainsKey(indexName))
                {
                    // Only the first row of an index sets its flags and expression. A DBNull or
                    // non-string expression is stored as null.
                    _indexCollection[tableName].Add(indexName, new IndexItem(indexName, isClustered, isFuctionBased, expression != null && expression != DBNull.Value? expression as string:null));
                }
                _indexCollection[tableName][indexName].Columns.Add(columnName);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers reach it without taking the lock.
        /// </summary>
        public Dictionary<string, Dictionary<string, IndexItem>> IndexCollection1
        {
            get { return _indexCollection; }
        }

        public IndexCollection(ConnectionInformation information)
        {
            _information = information;
        }

        public bool IsIndexExists(string tableName, string indexName)
        {
            _lock.EnterReadLock();
            try
            {
                // The table lookup ignores case, but the index name must match exactly, because
                // each inner dictionary uses the default comparer.
                return _indexCollection.ContainsKey(tableName.ToLower()) && _indexCollection[tableName.ToLower()].ContainsKey(indexName);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public IndexItem GetIndex(string tableName, string indexName)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_indexCollection.ContainsKey(tableName.ToLower()) || !_indexCollection[tableName.ToLower()].ContainsKey(indexName))
                    return null;
                return _indexCollection[tableName.ToLower()][indexName];
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns a new list that the caller may change freely; an unknown table gives an empty
        /// list, not null.
        /// </summary>
        public List<IndexItem> GetIndexesForTable(string tableName)
        {
            _lock.EnterReadLock();
            try
            {
                if (_indexCollection.ContainsKey(tableName.ToLower()))
                    return _indexCollection[tableName.ToLower()].Values.ToList();

                return new List<IndexItem>();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// A missing table or index is a no-op, and the table entry stays even after its last index
        /// is removed.
        /// </summary>
        public void RemoveIndex(string tableName, string indexName)
        {
            _lock.EnterWriteLock();
            try
            {
                if (_indexCollection.ContainsKey(tableName.ToLower()))
                {
                    _indexCollection[tableName.ToLower()].Remove(indexName);
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Inverts the cache into table, then column, then the indexes covering that column. For
        /// example, index IX1 on columns A and B of table t appears under both ["t"]["A"] and
        /// ["t"]["B"].
        /// </summary>
        public Dictionary<string, Dictionary<string, List<IndexItem>>> GetColumnIndex()
        {
            _lock.EnterReadLock();
            try
            {
                Dictionary<string, Dictionary<string, List<IndexItem>>> collection = new Dictionary<string, Dictionary<string, List<IndexItem>>>();
                foreach (KeyValuePair<string, Dictionary<string, IndexItem>> keyValuePair in _indexCollection)
                {
                    if (!collection.ContainsKey(keyValuePair.Key))
                    {
                        collection.Add(keyValuePair.Key, new Dictionary<string, List<IndexItem>>());
                    }
                    foreach (KeyValuePair<string, IndexItem> indexItem in keyValuePair.Value)
                    {
                        foreach (string columnName in indexItem.Value.Columns)
                        {
                            if (!collection[keyValuePair.Key].ContainsKey(columnName))
                            {
                                collection[keyValuePair.Key].Add(columnName, new List<IndexItem>());
                            }
                            collection[keyValuePair.Key][columnName].Add(indexItem.Value);
                        }
                    }
                }
                return collection;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the first index whose column count equals the number of names given and where
        /// each name is one of its columns or, for a function-based index, appears quoted in its
        /// expression. Asking for A and B matches an index on A and B but not one on A, B and C;
        /// null means no match.
        /// </summary>
        public IndexItem IsIndexContainsColumn(string tableName, params string[] columnName)
        {
            _lock.EnterReadLock();
            try
            {
                if (_indexCollection.ContainsKey(tableName.ToLower()))
                {
                    foreach (var index in _indexCollection[tableName.ToLower()].Values)
                    {
                        if (index.Columns.Count == columnName.Length && columnName.All(s => (index.Columns.Contains(s)) 
                        || (index.IsFunctionBased && IsUseColumn(s,index))))
                            return index;
                    }
                }
                return null;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Searches for the name in double quotes, starting from the first THEN when THEN appears
        /// after the start of the expression. For CASE WHEN "X"=1 THEN "Y" END, Y matches and X
        /// does not.
        /// </summary>
        private static bool IsUseColumn(string s, IndexItem index)
        {
            string expression = index.Expression;
            int idx = expression.IndexOf("THEN");
            if (idx > 0)
            {
                expression = expression.Substring(idx);
            }
            return expression.Contains(string.Format("\"{0}\"",s));
        }

        /// <summary>
        /// For Oracle, taken names come from every table and every virtual set; for other
        /// databases, only from the given table's entries. The names are copied under the read
        /// lock, and the suffix search runs after the lock is released.
        /// </summary>
        public string GetIndexName(string name, string tableName, MaxDbNameLength maxIndexNameLength)
        {
            List<string> indexes = new List<string>();
            _lock.EnterReadLock();
            try
            {
                if (_information.DatabaseType == EDatabaseType.Oracle)
                {
                    foreach (KeyValuePair<string, Dictionary<string, IndexItem>> indexCollection in _indexCollection)
                    {
                        indexes.AddRange(indexCollection.Value.Keys);
                    }
                    foreach (KeyValuePair<string, HashSet<string>> virtualIndex in _virtualIndex)
                    {
                        indexes.AddRange(virtualIndex.Value);
                    }
                }
                else
                {
                    if (_indexCollection.ContainsKey(tableName))
                    {
                        indexes = _indexCollection[tableName].Keys.ToList();
                    }
                    if (_virtualIndex.ContainsKey(tableName))
                    {
                        indexes.AddRange(_virtualIndex[tableName]);
                    }
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }
            // Spaces become underscores. A name that fails IsSatisfy with 3 is shortened by
            // TrimToSize and starts at counter 1, so it gets a suffix whenever any names are
            // taken.
            name = name.Replace(" ", "_");

            var counter = 0;
            if (!maxIndexNameLength.IsSatisfy(name, 3))
            {
                name = maxIndexNameLength.TrimToSize(name, 3);
                counter = 1;
            }
            // With no taken names, the name is returned without a suffix, even after trimming.
            if (indexes.Count == 0)
            {
                return name;
            }

            // The suffix counts up until the name is unused under exact, case-sensitive
            // comparison. With my_idx and my_idx_01 taken, "my idx" becomes my_idx_02; the :00
            // format pads 1 to 01 but leaves 100 as 100.
            var resultDBName = counter != 0 ? $"{name}_{counter:00}" : name;
            while (indexes.FindAll(attribute => attribute.Equals(resultDBName)).Count > 0)
            {
                counter++;
                resultDBName = $"{name}_{counter:00}";
            }
            return resultDBName;
        }

        /// <summary>
        /// Reserves a name under dbName, so later GetIndexName calls treat it as taken. Non-Oracle
        /// lookups find it only when dbName equals the table name given there, and adding the same
        /// name twice has no effect.
        /// </summary>
        public void AddVirtualIndexName(string indexName, string dbName)
        {
            _lock.EnterWriteLock();
            try
            {
                if (!_virtualIndex.ContainsKey(dbName))
                {
                    _virtualIndex.Add(dbName, new HashSet<string>());
                }
                _virtualIndex[dbName].Add(indexName);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
