/*
 * Gathers every statement held by one mapping source, each paired with a label naming its role, so
 * callers can walk a source's expressions in one pass. Labels of derived fields and parameters
 * include their names.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// Helpers over mapping sources.
    /// </summary>
    public static class DBMappingExtensions
    {
        /// <summary>
        /// Every statement of the source with what it is for: join condition, data filter, time
        /// filter, derived fields and additional parameters (empty ones skipped).
        /// </summary>
        public static IEnumerable<Tuple<BaseStatement, string>> GetAllStatements(this DBMappingSourceBase source)
        {
            // A null source throws ArgumentNullException; a source holding no statements gives an
            // empty list.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Result order is the join condition, data filter, time filter, then derived fields
            // and parameters in collection order.
            var result = new List<Tuple<BaseStatement, string>>();
            if (source.JoinCondition != null)
            {
                result.Add(Tuple.Create(source.JoinCondition, "join condition"));
            }
            if (source.DataFilter != null)
            {
                result.Add(Tuple.Create(source.DataFilter, "data filter"));
            }
            if (source.TimeFilter != null)
            {
                result.Add(Tuple.Create(source.TimeFilter, "time filter"));
            }
            // DerivedFields and AdditionalParameters setters replace null with empty collections,
            // so these loops need no null check.
            foreach (var field in source.DerivedFields)
            {
                if (field.TransformationExpression != null)
                {
                    // The cast makes Tuple.Create infer BaseStatement, matching the list's element
                    // type.
                    result.Add(Tuple.Create((BaseStatement)field.TransformationExpression, string.Format("derived field '{0}'", field.Name)));
                }
            }
            foreach (var parameter in source.AdditionalParameters)
            {
                if (parameter.Expression != null)
                {
                    // A parameter named "from" is labelled "parameter 'from'".
                    result.Add(Tuple.Create(parameter.Expression, string.Format("parameter '{0}'", parameter.Name)));
                }
            }
            return result;
        }
    }
}
