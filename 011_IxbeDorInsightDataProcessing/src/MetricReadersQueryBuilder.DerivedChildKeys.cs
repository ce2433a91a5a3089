/*
 * Resolves a derived metric's result key into the child metric keys its expression depends on,
 * mapping each child key to the operands that reference it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataProcessing;
internal sealed partial class MetricReadersQueryBuilder
{
	private IReadOnlyDictionary<MetricResultKey, ReadOnlyCollection<AnotherKPIOperand>> GetDerivedChildKeys(MetricResultKey key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}
		// The cast to DerivedMetric below relies on this check, since only derived keys carry a
		// statement.
		if (key.Kind != MetricKind.Derived)
		{
			throw new ArgumentException("key.Kind != MetricKind.Derived");
		}
		DerivedMetric metric = (DerivedMetric)key.Metric;
		MathExpression statement = metric.Statement;
		AnotherKpiCollectorVisitor anotherKpiCollectorVisitor = new AnotherKpiCollectorVisitor();
		// The visitor walks the whole expression and collects every operand that refers to another
		// KPI.
		anotherKpiCollectorVisitor.Visit(statement);
		// A child key keeps only those submetric dimensions that have a value in this operand's
		// dimension info, plus the user filters for them; operands yielding the same child key
		// share one dictionary entry.
		return (from operand in anotherKpiCollectorVisitor.Operands
			let submetric = this.Project.Metrics[operand.Metric]
			let submetricdimension = metric.AllDimensionsInfo[operand.Id]
			let dimensions = submetric.Dimensions.Where((DimensionItem dim) => submetricdimension.Dimensions[dim.Id].HasValue).ToDimensionItemCollection()
			let filters = GetUserFilters(dimensions)
			let child = key.DerivedChild(submetric, ((KeyedItemCollection<string, DimensionItem>)dimensions).Keys(), filters)
			group operand by child).Select((IGrouping<MetricResultKey, AnotherKPIOperand> group) => Pair.Create<MetricResultKey, ReadOnlyCollection<AnotherKPIOperand>>(group.Key, group.ToReadOnlyList())).ToDictionary();
	}
}
