namespace IxbeDor.Insight.Storage.DataAccess
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.ComponentModel;
    using DataDefs.Interfaces;

    #endregion // Using Directives

    /// <summary>
    /// Provides basic data access operations from table.
    /// </summary>
    /// <typeparam name="T">Type of entity</typeparam>
    public sealed class EntityRepository<T> where T : class, IEntity, new()
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityRepository&lt;T&gt;"/> class.
        /// </summary>
        public EntityRepository()
        {
            Builder = new EntityCommandBuilder<T>();
        }

        #endregion // Constructors

        #region Properties

        private EntityCommandBuilder<T> Builder { get; set; }

        #endregion // Properties

        #region Read Method

        /// <summary>
        /// Reads entity object from data record.
        /// </summary>
        /// <param name="record">Data record to be read</param>
        /// <returns>An instance of a specified item</returns>
        public T Read(IDataRecord record)
        {
            return Builder.Read(record);
        }

        #endregion // Read Method

        #region CRUD Methods

        /// <summary>
        /// Loads all items from database.
        /// </summary>
        /// <param name="context">Connection information</param>
        /// <param name="parent">Parent item</param>
        /// <returns>Enumerable list of objects</returns>
        public IList<T> SelectAll(CommandContext context, object parent)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            using (IDataReader reader = context.ExecuteReader(Builder.CreateSelectAllCommand(parent)))
            {
                // Items are copied into a plain list on return, so the BindingList is never handed
                // to callers.
                IList<T> items = new BindingList<T>();
                while (reader.Read())
                {
                    items.Add(Read(reader));
                }

                return items.ToList();
            }
        }

        /// <summary>
        /// Loads an item from database.
        /// </summary>
        /// <param name="context">Connection information</param>
        /// <param name="id">ID of item to be selected</param>
        /// <returns>Instance of target entity.</returns>
        public T Select(CommandContext context, long id)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            using (IDataReader reader = context.ExecuteReader(Builder.CreateSelectCommand(id)))
            {
                if (reader.Read())
                {
                    return Read(reader);
                }

                // Missing rows are reported with an exception, never with a null result.
                throw CreateItemNotFoundException(id);
            }
        }

        /// <summary>
        /// Creates new record in table.
        /// </summary>
        /// <param name="context">Connection information</param>
        /// <param name="item">The item to be inserted</param>
        /// <returns>The ID of new item.</returns>
        public int Insert(CommandContext context, T item)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The new key is read back with a separate query inside the same transaction so it
            // belongs to the row just inserted.
            context.ExecuteNonQuery(Builder.CreateInsertCommand(item));
            // The key is narrowed to int although select and delete take long, so a key above
            // Int32.MaxValue throws OverflowException here.
            return Convert.ToInt32(DatabaseManager.SQLQueryExecutor.ExecuteScalar(
                context.ConnectionInformation, Builder.CreateAutoIncrementSelectCommand(context.ConnectionInformation), context.Transaction));
        }

        /// <summary>
        /// Updates an existing record in table.
        /// </summary>
        /// <param name="context">Connection information</param>
        /// <param name="item">The item to be updated</param>
        public void Update(CommandContext context, T item)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if ((object)item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Zero affected rows means no row has the item's key, which is reported the same way
            // as a failed select.
            if (context.ExecuteNonQuery(Builder.CreateUpdateCommand(item)) < 1)
            {
                throw CreateItemNotFoundException(item.PrimaryKey);
            }
        }

        /// <summary>
        /// Removes an existing record in table.
        /// </summary>
        /// <param name="context">Connection information</param>
        /// <param name="id">The primary key of row in table</param>
        public void Delete(CommandContext context, long id)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.ExecuteNonQuery(Builder.CreateDeleteCommand(id)) < 1)
            {
                throw CreateItemNotFoundException(id);
            }
        }

        /// <summary>
        /// Deletes all items from the table.
        /// </summary>
        /// <param name="context">Connection information</param>
        /// <param name="parent">Parent item</param>
        /// <returns>Returns the number of deleted items</returns>
        public int DeleteAll(CommandContext context, object parent)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // This returns the row count and never throws when nothing matched.
            return context.ExecuteNonQuery(Builder.CreateDeleteAllCommand(parent));
        }

        #endregion // CRUD Methods

        #region Private Methods

        private Exception CreateItemNotFoundException(long id)
        {
            return new DataAccessException(string.Format("Item with primary key \"{0}\" = {1} is not found in table \"{2}\".", Builder.PrimaryKeyName, id, Builder.TableName));
        }
        #endregion // Private Methods

    }
}
