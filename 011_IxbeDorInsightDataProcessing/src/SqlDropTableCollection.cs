using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Collection of <see cref="SqlDropTable"/> objects keyed by names of tables they drop.
    /// </summary>
    [Serializable]
    public sealed class SqlDropTableCollection
        : KeyedItemCollection<string, SqlDropTable>
    {
        /// <summary>
        /// Constructs an empty <see cref="SqlDropTableCollection"/> collection instance.
        /// </summary>
        public SqlDropTableCollection()
        {
        }

        /// <summary>
        /// Constructs <see cref="SqlDropTableCollection"/> collection instance from the specified collection of
        /// <see cref="SqlDropTable"/>.
        /// </summary>
        /// <param name="items">
        /// Collection of <see cref="SqlDropTable"/> to create collection from. If <see langword="null"/>, an empty
        /// collection is created.
        /// </param>
        public SqlDropTableCollection([ItemCanBeNull] IEnumerable<SqlDropTable> items)
            : base(items)
        {
        }

        /// <summary>
        /// When overridden in a derived class, extracts a key from the specified element.
        /// </summary>
        /// <param name="item">
        /// <see cref="SqlDropTable"/> to extract key from. This parameter cannot be <see langword="null"/>.
        /// </param>
        /// <returns>
        /// Key for the specified element.
        /// </returns>
        protected override string GetKeyForItem(SqlDropTable item)
        {
            // The base collection relies on this method for keys, so a null item, a null table or
            // an empty table name is rejected here before it can become a key.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.Table == null)
            {
                throw new ArgumentException($"{nameof(item)}.{nameof(item.Table)} == null", nameof(item));
            }

            if (string.IsNullOrEmpty(item.Table.Name))
            {
                throw new ArgumentException($"String.IsNullOrEmpty({nameof(item)}.{nameof(item.Table)}.{nameof(item.Table.Name)})", nameof(item));
            }

            return item.Table.Name;
        }

        /// <summary>
        /// Determines whether the collection contains particular element or not.
        /// </summary>
        /// <param name="table">
        /// <see cref="SqlDropTable"/> to locate in the collection.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the collection contains the specified item; otherwise, <see langword="false"/>.
        /// </returns>
        [CollectionAccess(CollectionAccessType.Read)]
        public bool Contains([CanBeNull] SqlDropTable table)
        {
            // A null item, a null table or an empty name simply reports absent; without this check
            // GetKeyForItem would throw inside what should be a read-only query.
            if (string.IsNullOrEmpty(table?.Table?.Name))
            {
                return false;
            }

            var tableName = GetKeyForItem(table);
            // The lookup is by table name only, so any other item dropping a table with the same
            // name also counts as contained.
            return Contains(tableName);
        }
    }
}
