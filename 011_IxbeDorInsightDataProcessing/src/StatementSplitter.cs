/*
 * Breaks filter statements into parts that each read columns from a single table, and groups those
 * parts by that table's name. The generic Split converts each statement to an ObjectExpression,
 * passes the array to the ObjectExpression overload, then converts every grouped part back into a
 * statement with the shared Parameters. The overload flattens each statement along its And nodes,
 * gathers the columns of each conjunct with a visitor, and keeps a conjunct only when those
 * columns name exactly one distinct table. Conjuncts that touch no table, or several, are dropped.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataProcessing.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Splits a statement to statements with only one source in each.
    /// </summary>
    internal sealed class StatementSplitter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatementSplitter"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="project">The project.</param>
        /// <exception cref="ArgumentNullException">
        /// document
        /// or
        /// project
        /// </exception>
        public StatementSplitter(IDBMappingDocument document, Project project)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            Document = document;
            // These parameters are built once and reused for every back-conversion in Split<T>,
            // with formatting fixed to Constants.DefaultCulture.
            Parameters = new ObjectExpressionContextualVisitor<BaseExpressionElement>.Parameters
            {
                Project = project,
                FormatProvider = Constants.DefaultCulture
            };
        }

        private ObjectExpressionContextualVisitor<BaseExpressionElement>.Parameters Parameters { get; }

        private IDBMappingDocument Document { get; }

        /// <summary>
        /// Splits the specified statements.
        /// </summary>
        /// <typeparam name="T">Type of the statement to use.</typeparam>
        /// <param name="statements">The statements to split.</param>
        /// <returns>
        /// Dictionary of sources associated with statements.
        /// </returns>
        /// <exception cref="ArgumentNullException">statements</exception>
        public IDictionary<string, List<BaseStatement>> Split<T>(params T[] statements) where T : BaseExpressionElement
        {
            if (statements == null)
            {
                throw new ArgumentNullException(nameof(statements));
            }
            // Null input statements are skipped, as are statements the converter turns into null,
            // so fewer expressions than statements may reach the split.
            var converter = new StatementToObjectExpressionConverter(Parameters.Project, Document.GetObjectId());
            var expressions = statements
                .Where(item => item != null)
                .Select(item => converter.Convert(item))
                .Where(item => item != null)
                .ToArray();

            // Each key is a table name, and each value holds that table's conjuncts converted back
            // into BaseStatement objects, in the order they were found.
            return this.Split(expressions)
                .ToDictionary(
                    item => item.Key,
                    item => item.Value.Select(
                        (ObjectExpression v) => (BaseStatement)ObjectExpressionToStatementConverter.Convert(v, Parameters)).ToList());
        }

        private static readonly IEqualityComparer<ICollection<string>> SourcesComparer =
            Comparers.Collection<string>();

        /// <summary>
        ///  Splits the specified statements.
        /// </summary>
        /// <param name="statements">The statements.</param>
        /// <returns>Dictionary of sources associated with statements.</returns>
        /// <exception cref="ArgumentNullException">statements</exception>
        public IDictionary<string, List<ObjectExpression>> Split(params ObjectExpression[] statements)
        {
            if (statements == null)
            {
                throw new ArgumentNullException(nameof(statements));
            }

            // For example, (A.x = 1 And B.y = 2) And A.z > 0 gives A -> [A.x = 1, A.z > 0] and B
            // -> [B.y = 2]. A null element in the array throws ArgumentNullException from
            // SplitExpression when ToDictionary runs. An empty array gives an empty dictionary.
            return statements
                .SelectMany(statement => GetSingleSourceParts(statement), (statement, item) => new { statement, item })
                .GroupBy(a => a.item.source, a => a.item.expression)
                .Select(group => new { group.Key, Value = group.ToList() })
                .ToDictionary(item => item.Key, item => item.Value);
        }

        private IEnumerable<(string source, ObjectExpression expression)> GetSingleSourceParts(
            ObjectExpression statement)
        {
            foreach (var splitExpression in SplitExpression(statement))
            {
                var sources = Sources(splitExpression);
                // A constant-only conjunct has a count of 0, and a conjunct joining two tables has
                // a count of 2, so both are left out without notice.
                if (sources.Count == 1)
                {
                    yield return (sources.Single(), splitExpression);
                }
            }
        }

        /// <summary>
        /// Visits an expression tree and pushes every DatabaseColumnExpression it reaches onto the
        /// visitor's Stack.
        /// </summary>
        private sealed class ColumnsFinder : ObjectExpressionVisitor<DatabaseColumnExpression>
        {
            /// <inheritdoc />
            protected override void OnDatabaseColumnVisited(DatabaseColumnExpression expression)
            {
                if (expression == null)
                {
                    throw new ArgumentNullException(nameof(expression));
                }
                this.Stack.Add(expression);
            }

            /// <summary>
            /// Finds the specified expression.
            /// </summary>
            /// <param name="expression">The expression.</param>
            /// <returns>Columns of the expression.</returns>
            public DatabaseColumnExpression[] Find(ObjectExpression expression)
            {
                // The visit runs between BeginBlock and EndBlock, and Find returns what EndBlock
                // yields.
                this.Stack.BeginBlock();
                this.Visit(expression);
                return this.Stack.EndBlock();
            }
        }

        private static ICollection<DatabaseColumnExpression> GetColumns(ObjectExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            var finder = new ColumnsFinder();
            // A new finder is made for each call, and a null result is treated as no columns.
            return finder.Find(expression) ?? Array.Empty<DatabaseColumnExpression>();
        }

        private static IEnumerable<ObjectExpression> SplitExpression(ObjectExpression statement)
        {
            if (statement == null)
            {
                throw new ArgumentNullException(nameof(statement));
            }

            // Only And nodes are split. An Or node, or any other kind, is yielded whole, so an Or
            // that mixes tables ends up with two sources and is dropped.
            if (statement.Kind != ObjectExpressionKind.And)
            {
                yield return statement;
                yield break;
            }

            // This cast relies on an And node being a BinaryExpression. The recursion yields
            // leaves from left to right, so And(And(a, b), c) gives a, b, c.
            var binary = (BinaryExpression)statement;

            foreach (var item in SplitExpression(binary.Left))
            {
                yield return item;
            }

            foreach (var item in SplitExpression(binary.Right))
            {
                yield return item;
            }
        }

        private ICollection<string> Sources(ObjectExpression node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Distinct makes several columns from the same table count as one source. Table names
            // are compared with default string equality, which is case-sensitive.
            return
                GetColumns(node)
                    .Select(item => item.TableName)
                    .Distinct()
                    .ToList();
        }
    }
}
