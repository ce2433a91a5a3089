using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DBCore;




namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Represents properties of a SELECT query.
    /// </summary>
    public sealed class SqlSelectBuilder
    {
        /// <summary>
        /// Gets or sets an object which represents the FROM clause of this query.
        /// </summary>
        /// <value>
        /// An object which represents the FROM clause of this query.
        /// </value>
        /// <remarks>
        /// This can be a <see cref="SqlTable"/>, <see cref="SqlUnion"/> or another <see cref="ISqlQuery"/>.
        /// The FROM clause can be emitted without an object, e.g. <c>SELECT version()</c>.
        /// It is not applicable to every DBMS.
        /// </remarks>
        public ISqlCode Source { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use table aliases (if the DBMS supports it).
        /// Default is <c>true</c>.
        /// </summary>
        /// <value>
        /// A value indicating whether to use table aliases (if the DBMS supports it).
        /// </value>
        public bool UseAliases { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether there should by a <c>DISTINCT</c> keyword before the first output element
        /// (an element of the <see cref="Items"/> list).
        /// </summary>
        /// <value>
        /// A value indicating whether there should by a <c>DISTINCT</c> keyword before the first output element.
        /// </value>
        public bool IsDistinct { get; set; }

        /// <summary>
        /// Gets the expressions describing the output values of this query.
        /// </summary>
        /// <value>
        /// The expressions describing the output values of this query.
        /// </value>
        /// <remarks>
        /// Every element of this list is an expression (of one of the supported types)
        /// built from the columns via the sql DSL.
        /// </remarks>
        public IList<ITypedExpression<ISqlExpression>> Items { get; } = new List<ITypedExpression<ISqlExpression>>();

        /// <summary>
        /// Gets or sets the expressions to be used in the
        /// <c>GROUP BY</c> clause.
        /// </summary>
        /// <value>
        /// The expressions to be used in the
        /// <c>GROUP BY</c> clause.
        /// </value>
        /// <remarks>
        /// Every element of this sequence is an expression (of one of the supported types)
        /// built from the columns via the sql DSL.
        /// </remarks>
        public IList<ITypedExpression<ISqlExpression>> GroupBy { get; } = new List<ITypedExpression<ISqlExpression>>();

        /// <summary>
        /// Gets or sets the join operations to process.
        /// </summary>
        /// <value>
        /// The join operations to process.
        /// </value>
        public IList<SqlJoin> Joins { get; } = new List<SqlJoin>();

        /// <summary>
        /// Gets or sets the list of sequences of conditions
        /// to be used in the <c>WHERE</c> clause.
        /// </summary>
        /// <value>
        /// The list of sequences of conditions
        /// to be used in the <c>WHERE</c> clause.
        /// </value>
        /// <remarks>
        /// Conditions in a sequence are connected with the <c>AND</c> keyword.
        /// Sequences are connected with the <c>OR</c> keyword.
        /// </remarks>
        public IList<IReadOnlyCollection<ISqlOperand>> Where { get; } = new List<IReadOnlyCollection<ISqlOperand>>();

        /// <summary>
        /// Gets or sets the list of sequences of conditions
        /// to be used in the <c>HAVING</c> clause.
        /// </summary>
        /// <value>
        /// The list of sequences of conditions
        /// to be used in the <c>HAVING</c> clause.
        /// </value>
        /// <remarks>
        /// Conditions in a sequence are connected with the <c>AND</c> keyword.
        /// Sequences are connected with the <c>OR</c> keyword.
        /// </remarks>
        public IList<IReadOnlyCollection<ISqlOperand>> Having { get; } = new List<IReadOnlyCollection<ISqlOperand>>();

        /// <summary>
        /// Gets or sets the list of expressions and their ordering to be used in the <c>ORDER BY</c> clause.
        /// </summary>
        /// <value>
        /// The list of expressions and their ordering to be used in the <c>ORDER BY</c> clause.
        /// </value>
        public IList<SqlOrderBy> OrderBy { get; } = new List<SqlOrderBy>();

        /// <summary>
        /// Gets or sets the number of records starting from the beginning taken from the result.
        /// Set this value to <c>-1</c> to disable this option.
        /// </summary>
        /// <value>
        /// The number of records starting from the beginning taken from the result.
        /// </value>
        public int Top { get; set; } = -1;

        /// <summary>
        /// Gets or sets the index of the first record (starting at zero) from the result to be returned.
        /// Set this value to <c>-1</c> to disable this option.
        /// </summary>
        /// <value>
        /// The index of the first record (starting at zero) from the result to be returned.
        /// </value>
        public int StartRow { get; set; }

        /// <summary>
        /// Creates a <see cref="SqlSelect"/> instance based on the current object.
        /// </summary>
        /// <returns>
        /// A newly created <see cref="SqlSelect"/> instance.
        /// </returns>
        public SqlSelect ToSqlSelect()
        {
            // Items and GroupBy keep their typed wrappers; only the plain expressions go into the
            // SqlSelect, so the type information stays here and reaches readers through
            // CreateIndexes.
            var items = Items.Expressions();
            var groupBy = GroupBy.Expressions();
            // The inner collections of Where are joined with AND. Each list element is one AND
            // group, so an empty Where or Having list yields no condition at all.
            var where = Where.JoinMany(SqlExtensions.OpAnd);
            var having = Having.JoinMany(SqlExtensions.OpAnd);
            // Top and StartRow are passed through as given, so -1 for Top means no limit. StartRow
            // defaults to 0, not -1, so an untouched builder starts at the first row.
            return new SqlSelect(Source, items, groupBy, Joins, where, having, OrderBy) { UseAlias = UseAliases, Distinct = IsDistinct, TopRecordsCount = Top, StartFromRecord = StartRow };
        }

        /// <summary>
        /// Creates an enumerable collection of indexes for expressions in this object.
        /// </summary>
        /// <returns>
        /// An enumerable collection of indexes for expressions in this object.
        /// </returns>
        public IEnumerable<ExpressionIndex> CreateIndexes()
        {
            // The index of each item is its position in Items, which matches its column position
            // in the emitted SELECT. Reordering Items after creating indexes would make the
            // indexes point at the wrong columns.
            return Items.Zip(Enumerable.Range(0, Items.Count), (expr, index) => new ExpressionIndex(expr, index));
        }

    }
}
