/*
 * Converts a KPI statement into an SQL-layer expression in one of two modes. In the record mode,
 * field operands become columns of one table, named through a dimension lookup. In the
 * derived-metric mode, references to other KPIs are replaced by SQL code that has already been
 * built. Each static entry point creates a fresh visitor that holds only what its mode needs and
 * runs VisitStatement once. An operand that needs the part its mode lacks fails when it is
 * visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class QueryStatementVisitor : SqlLayerExpressionConverter
    {
        /// <summary>
        /// Private, so instances come only from the static entry points; any argument a mode leaves
        /// null makes the matching operand kind unusable.
        /// </summary>
        private QueryStatementVisitor(
            Project project = null,
            string locale = null,
            SqlTable table = null,
            Func<Guid, ISqlCode> resolveMetric = null,
            IEnumerable<DimensionItem> dimensions = null,
            IEnumerable<KeyValuePair<string, ISqlCode>> variables = null,
            IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
            : base(project, locale, variables, parameterValues)
        {
            this.Table = table;
            this.ResolveMetric = resolveMetric;
            // Keyed by dimension Id; ToDictionary throws on two items with the same Id, and a null
            // list gives an empty map, so any field lookup then fails.
            this.Dimensions = dimensions?.ToDictionary(item => item.Id) ?? new Dictionary<string, DimensionItem>();
        }

        private SqlTable Table { get; }
        private Func<Guid, ISqlCode> ResolveMetric { get; }
        private IDictionary<string, DimensionItem> Dimensions { get; }

        public static ISqlExpression VisitRecordStatement(Project project, string locale, BaseStatement statement, SqlTable table, IEnumerable<DimensionItem> dimensions, IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
        {
            // No resolver is given here, so an AnotherKPIOperand inside a record statement throws
            // InvalidOperationException.
            var visitor = new QueryStatementVisitor(project, locale, table: table, dimensions: dimensions, parameterValues: parameterValues);
            return visitor.VisitStatement<ISqlExpression>(statement);
        }

        public static ISqlExpression VisitDerivedMetricStatement(Project project, string locale, BaseStatement statement, IEnumerable<KeyValuePair<Guid, ISqlCode>> metrics, IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
        {
            var metricResults = metrics.ToDictionary();
            // A missing id yields null, which GetExpression turns into an
            // InvalidOperationException.
            Func<Guid, ISqlCode> resolveMetric = id => metricResults.GetValueOrDefault(id);
            var visitor = new QueryStatementVisitor(project, locale, resolveMetric: resolveMetric, parameterValues: parameterValues);
            return visitor.VisitStatement<ISqlExpression>(statement);
        }

        public static ISqlExpression VisitDerivedMetricStatement(Project project, string locale, BaseStatement statement, Func<Guid, ISqlCode> resolveMetric, IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
        {
            // No table or dimensions are given, so a FieldOperand in a derived metric fails the
            // base class checks.
            var visitor = new QueryStatementVisitor(project, locale, resolveMetric: resolveMetric, parameterValues: parameterValues);
            return visitor.VisitStatement<ISqlExpression>(statement);
        }

        protected override string GetDbName(string dimensionId)
        {
            // The indexer throws KeyNotFoundException for an id that is not among the supplied
            // dimensions.
            return this.Dimensions[dimensionId].DBName;
        }

        protected override SqlTable GetTable(FieldOperand operand)
        {
            // Every field uses the one table; the ProcessPropertyOperand overload is not
            // overridden, so it gets null from the base and fails verification.
            return this.Table;
        }

        protected override ISqlCode GetExpression(AnotherKPIOperand operand)
        {
            if (operand == null)
                throw new ArgumentNullException(nameof(operand));

            if (this.ResolveMetric == null)
                throw new InvalidOperationException($"Can't process AnotherKPIOperand \"{operand.Id}\". Cause: func \"{nameof(this.ResolveMetric)}\" is not definded");

            var code = this.ResolveMetric.Invoke(operand.Id);
            if (code == null)
                throw new InvalidOperationException($"AnotherKPIOperand with id \"{operand.Id}\" is null or not found.");
            
            return code;
        }
    }
}
