/*
 * Validates a metric pool document and returns its problems as a list of save-level errors instead
 * of throwing, except when an argument is null. The static Check builds a checker around the
 * storage and user, then the instance Check runs the rules in sequence: time and item-type rules
 * on dimensions, MetricId rules on value fields, cyclic DB-mapping relations, MPAT item rules,
 * circular weight chains and weight additivity. The Values helper supplies the value-purpose
 * MetricDimensionItem list to several of these rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace IxbeDor.Insight.DataDefs;

public sealed class MetricPoolDocumentChecker
{
    /// <summary>
    /// Private, so a checker can only be built through the static Check, and a null storage or user
    /// fails before any rule runs.
    /// </summary>
    private MetricPoolDocumentChecker(IDocumentStorage storage, User user)
    {
        if (storage == null)
        {
            throw new ArgumentNullException(nameof(storage));
        }

        if (user == null)
        {
            throw new ArgumentNullException(nameof(user));
        }

        Storage = storage;
        User = user;
    }

    private IDocumentStorage Storage { get; }
    private User User { get; }

    public static List<DocumentErrorArgs> Check(MetricPool metricPool, IDocumentStorage storage, User user)
    {
        var checker = new MetricPoolDocumentChecker(storage, user);

        return checker.Check(metricPool);
    }

    /// <summary>
    /// Each rule appends its message and lets the later rules still run, so one document can return
    /// many errors; a null pool throws instead.
    /// </summary>
    private List<DocumentErrorArgs> Check(MetricPool metricPool)
    {
        if (metricPool == null)
        {
            throw new ArgumentNullException(nameof(metricPool));
        }

        var result = new List<DocumentErrorArgs>();

        void AddError(string message) => result.Add(DocumentErrorArgs.CreateSave(message, EProblemLevel.Error));

        var documentBody = metricPool.Template;

        var timeFields = documentBody.Dimensions.Where(d => d.Purpose == DimensionPurpose.Time).ToList();
        if (timeFields.Count > 1)
        {
            var ids = string.Join(",", timeFields.Select(f => f.Id));
            AddError($"Metric Pool can have only one Time field. Now there is Time fields: {ids}");
        }

        // Compares the full count with the count of MetricDimensionItem, because Values() keeps
        // only MetricDimensionItem among the value dimensions and skips any other item type.
        if (documentBody.Dimensions.Count != documentBody.Dimensions.OfType<MetricDimensionItem>().Count())
        {
            AddError("Metric Pool can have only MetricDimensionItem in items list");
        }

        var values = Values(metricPool);

        var valueFields = values.Where(d => d.Purpose == DimensionPurpose.Value).ToList();

        if (valueFields.Any(d => d.MetricId == Guid.Empty))
        {
            AddError("Value field must have filled MetricId property");
        }

        // Value fields that all have Guid.Empty also form one group here, so two such fields raise
        // both this error and the empty-MetricId error.
        if (valueFields.GroupBy(d => d.MetricId).Any(g => g.Count() > 1))
        {
            AddError("Value field must have unique MetricId property");
        }

        result.AddRange(documentBody.DBMapping.CheckedCyclicRelations(Storage, metricPool.Id, documentBody.Dimensions));

        if (documentBody.Mpats.Any(mpat => mpat.Id == Guid.Empty))
        {
            AddError("MPAT item Id can not be empty");
        }

        if (documentBody.Mpats.GroupBy(mpat => mpat.Id).Any(g => g.Count() > 1))
        {
            AddError("MPAT item Id should be unique");
        }

        if (documentBody.Mpats.Any(mpat => string.IsNullOrWhiteSpace(mpat.DBName)))
        {
            AddError("MPAT item DBName can not be empty");
        }

        // Names are trimmed before grouping, so "a" and " a " count as duplicates; all null
        // DBNames fall into one group as well.
        if (documentBody.Mpats.GroupBy(mpat => mpat.DBName?.Trim()).Any(g => g.Count() > 1))
        {
            AddError("MPAT item DBName should be unique");
        }

        // Pairs every dimension id referenced by any MPAT with its matching template dimension, or
        // null when none matches; SingleOrDefault throws if two template dimensions share that id.
        var mpatDimensions = (from mpat in documentBody.Mpats
                              from mpatDimensionId in mpat.DimensionIds
                              select new { mpat, mpatDimensionId})
            .GroupJoin(documentBody.Dimensions,
                       a => a.mpatDimensionId,
                       dimension => dimension.Id,
                       (a, dims) => new { a.mpatDimensionId, metricDimension = dims.SingleOrDefault(), })
            .ToList();

        foreach (var d in mpatDimensions.Where(d => d.metricDimension == null))
        {
            AddError($"MPAT item's dimension '{d.mpatDimensionId}', not exists in Metric");
        }

        // Entries whose dimension is missing give null here and are skipped, since they were
        // already reported just above; Distinct reports an id once even when several MPATs
        // reference it.
        var notApproptiatePurpose = mpatDimensions.Where(d => d.metricDimension?.Purpose is DimensionPurpose.Value);
        foreach (var dim in notApproptiatePurpose.Select(d => d.mpatDimensionId).Distinct())
        {
            AddError($"MPAT item's dimension '{dim}', should have Purpose Dimension");
        }

        var setComparer = Comparers.Set<string>(StringComparer.InvariantCulture);
        // MPATs are grouped by DimensionIds under setComparer, and the error is raised when two
        // MPATs in one group share a Scale; for example, two MPATs with equal dimension sets and
        // both Scale 1 fail, while Scale 1 and 2 pass.
        if (documentBody.Mpats.GroupBy(mpat => mpat.DimensionIds, (dims, mpats) => mpats, setComparer).Any(g => g.GroupBy(mp => mp.Scale).Any(gg => gg.Count() > 1)))
        {
            AddError("MPAT items should have unique dimensions set and scale");
        }

        var circularWeightRules = GetCircularWeightReferencesErrors(metricPool);
        foreach (var error in circularWeightRules)
        {
            result.Add(error);
        }

        // Only metrics with a non-empty weight id are checked, and the weight id is looked up
        // among all template dimensions.
        foreach (var metric in values)
        {
            if (!string.IsNullOrEmpty(metric.WeightDimensionId) && !IsAdditiveDimension(metric.WeightDimensionId, metricPool))
            {
                AddError($"Metric {metric} has non additive weight {metric.WeightDimensionId}");
            }
        }

        return result;
    }

    /// <summary>
    /// Because this is an iterator, the null check and the map building run only when the caller
    /// starts enumerating the result.
    /// </summary>
    private IEnumerable<DocumentErrorArgs> GetCircularWeightReferencesErrors(
        MetricPool metricPool)
    {
        if (metricPool == null)
        {
            throw new ArgumentNullException(nameof(metricPool));
        }

        CircularCheckState state;
        // Maps each value metric's Id to its weight dimension id; metrics without a weight are
        // left out, so a chain stops at them.
        state.values = Values(metricPool)
            .Where(x => x.WeightDimensionId != null)
            .Select(x => Pair.Create(x.Id, x.WeightDimensionId))
            .ToDictionary();

        foreach (var dependency in state.values.Keys)
        {
            if (HasCircularWeightReferences(dependency, ref state))
            {
                yield return DocumentErrorArgs.CreateSave(
                    $"Metric {dependency} has circular weight reference",
                    EProblemLevel.Error);
            }
        }
    }

    /// <summary>
    /// Returns false when any mapping of the dimension uses an aggregation outside the additive
    /// set, either as its link transformation or as a derived field expression made of a single SQL
    /// function; for example, a link with "STDEV" is aggregating but not additive, so the result is
    /// false. Names outside both lists, such as an empty string, do not count against additivity.
    /// </summary>
    private bool IsAdditiveDimension(string dimensionId, MetricPool metricPool)
    {
        if (dimensionId == null)
        {
            throw new ArgumentNullException(nameof(dimensionId));
        }

        if (metricPool == null)
        {
            throw new ArgumentNullException(nameof(metricPool));
        }

        var dimension = metricPool.Template.Dimensions[dimensionId];

        var mappings = metricPool.Template.DBMapping.FindMapping(dimension);

        var nonAdditiveFunctions = mappings.Where(item => IsAggregationFunction(item.link.Transformation) &&
                                                          !IsAdditiveFunction(item.link.Transformation));

        // Matches each mapping with its derived field by derivedFieldId, keeps only fields that
        // have an expression reducible to one function name, and yields 1 per offending mapping,
        // since only existence is tested.
        var nonAdditiveExpression =
            from item in mappings.Select(mapping => (mapping, derived: mapping.dbMapping.DerivedFields.FirstOrDefault(item => item.Id == mapping.derivedFieldId)))
                .Where(a => a.derived?.TransformationExpression != null)
                .Select(a => (a, function: DerivedFunction(a.derived!.TransformationExpression)))
                .Where(a => a.function is not null)
                .Where(a => IsAggregationFunction(a.function!) && !IsAdditiveFunction(a.function!))
            select 1;

        return !nonAdditiveFunctions.Any() && !nonAdditiveExpression.Any();
    }

    private static bool IsAggregationFunction(string transformFunction)
    {
        // Matching is exact and case-sensitive, so "sum" is not treated as an aggregation.
        return transformFunction switch
        {
            "SUM" => true,
            "COUNT" => true,
            "AVG" => true,
            "MIN" => true,
            "MAX" => true,
            "STDEV" => true,
            "FIRST" => true,
            "LAST" => true,
            "COUNT UNIQUE" => true,
            _ => false,
        };
    }

    private static bool IsAdditiveFunction(string transformFunction)
    {
        // A subset of the aggregation list; STDEV, FIRST, LAST and COUNT UNIQUE are the
        // aggregations left out.
        return transformFunction switch
        {
            "SUM" => true,
            "COUNT" => true,
            "AVG" => true,
            "MIN" => true,
            "MAX" => true,
            _ => false,
        };
    }

    private static string? DerivedFunction(BaseStatement expression)
    {
        if (expression == null)
        {
            throw new ArgumentNullException(nameof(expression));
        }

        // Any other shape, such as a math expression with two elements, yields null and is ignored
        // by the additivity check.
        return expression is MathExpression mathExpression &&
               mathExpression.ExpressionElements.Count == 1 &&
               mathExpression.ExpressionElements[0] is SQLFunctionOperand function
            ? function.Name
            : null;
    }

    private IList<MetricDimensionItem> Values(MetricPool metricPool) =>
        metricPool.Template.Dimensions.Where(d => d.Purpose == DimensionPurpose.Value)
            .OfType<MetricDimensionItem>()
            .ToList();

    private struct CircularCheckState
    {
        public Dictionary<string, string> values;
    }

    /// <summary>
    /// Follows weight links from value through the map, recording each visited id. With A→B and
    /// B→A, starting at A gives {A}, then B is added, then A cannot be added, so true. With A→B and
    /// no entry for B, the walk reaches null and returns false. A start that only leads into a
    /// cycle, such as C→A with A↔B, also returns true.
    /// </summary>
    private static bool HasCircularWeightReferences(string value, ref CircularCheckState state)
    {
        string current = value;
        var hashes = new HashSet<string> { value };

        while(current != null)
        {
            current = state.values.GetValueOrDefault(current, null);
            if (current != null && !hashes.Add(current))
            {
                return true;
            }
        }

        return false;
    }
}
