using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// See <see cref="IDbTableSchema"/>.
    /// </summary>
    public abstract class DbTableSchema : IDbTableSchema
    {
        private IDictionary<string, ITypedExpression<SqlColumn>> Items { get; } =
            new Dictionary<string, ITypedExpression<SqlColumn>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DbTableSchema"/> class.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="alias">The alias.</param>
        protected DbTableSchema(string tableName, string alias = null)
        {
            // The alias goes into AliasPrefix and may be null, which is the default.
            this.Table = new SqlTable(tableName)
            {
                AliasPrefix = alias
            };

            // Columns is a read-only view over Items, so columns added later by derived
            // constructors still show through it.
            this.Columns = Items.AsReadOnly();
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>Added expression.</returns>
        /// <exception cref="ArgumentNullException">column</exception>
        private ITypedExpression<SqlColumn> AddColumn(ITypedExpression<SqlColumn> column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            // Columns are keyed by column name, and Dictionary.Add throws ArgumentException when a
            // name is added twice, so each column name may be registered only once per schema.
            this.Items.Add(column.Expression.Name, column);

            return column;
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="type">The type.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Added column.</returns>
        protected ITypedExpression<SqlColumn> AddColumn(
            string columnName,
            MetadataType type,
            ISqlExpression defaultValue = null)
        {
            // The column is built from the table's own SqlTable, so it is bound to this schema's
            // table and alias.
            return this.AddColumn(Table.CreateColumn(columnName, type, defaultValue));
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Added column.</returns>
        /// <exception cref="ArgumentNullException">metadata</exception>
        protected ITypedExpression<SqlColumn> AddColumn<TKey>(
            MetadataItem<TKey> metadata,
            ISqlExpression defaultValue = null)
        {
            return this.AddColumn(Table.CreateColumn(metadata, defaultValue));
        }

        /// <inheritdoc />
        public SqlTable Table { get; }

        /// <inheritdoc />
        public IReadOnlyDictionary<string, ITypedExpression<SqlColumn>> Columns { get; } 
    }
}
