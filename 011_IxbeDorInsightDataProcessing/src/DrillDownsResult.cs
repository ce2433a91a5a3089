/*
 * Builds a read-only dictionary that maps each drill-down key to a new column created on a SQL
 * table. A column's name comes from the key's kind. The caller may transform that name, and a name
 * generator then adjusts it before the column is created. A caller-supplied function picks each
 * column's type. The generic overload reads both the keys and the types from a query's own
 * drill-downs.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal static class DrillDownsResult
    {
        public static DrillDownReadOnlyDictionary<ITypedExpression<SqlColumn>> GetDrillDowns(
            SqlTable table,
            IEnumerable<ColumnDrillDown> drilldowns,
            Func<ColumnDrillDown, MetadataType> typer,
            Func<string, string> nameTransformer = null,
            DBCore.NameGenerator nameGenerator = null)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));
            if (typer == null)
                throw new ArgumentNullException(nameof(typer));

            // Without a caller-supplied generator, a fresh one is made for each call, so names are
            // only adjusted against the other names of this call.
            var namer = nameGenerator ?? QueryExtensions.ColumnNameGenerator();
            var mapping = drilldowns
                .Select(item => new { item, baseName = GetBaseDrillDownName(item.Key) })
                .Select(a => new { a, tempName = nameTransformer?.Invoke(a.baseName) ?? a.baseName })
                .Select(a => new { a, temporaryName = namer.GetName(a.tempName, false, false) })
                .Select(a => new { a, type = typer(a.a.a.item) })
                .Select(a => new { a, column = table.CreateColumn(a.a.temporaryName, a.type, null) })
                .Select(a => Pair.Create(a.a.a.a.a.item, (ITypedExpression<SqlColumn>)a.column));

            // Enumeration happens here, which is when the generator names each column and
            // CreateColumn runs, in the order of the input drill-downs.
            return mapping.ToDrillDownDictionary().AsReadOnly();
        }

        /// <summary>
        /// Creates one column per drill-down of the query, typed as the query's drill-down
        /// expression.
        /// </summary>
        public static DrillDownReadOnlyDictionary<ITypedExpression<SqlColumn>> GetDrillDowns<TQuery>(
            SqlTable table,
            IDrillDownsQuery<TQuery> query,
            DBCore.NameGenerator nameGenerator = null)
            where TQuery : ISqlQuery
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            // No name transformer is used, and each column takes the Type of the query's
            // expression for the same key.
            return GetDrillDowns(table, query.DrillDowns.Keys, item => query.DrillDowns[item].Type, null, nameGenerator);
        }

        /// <summary>
        /// A process-based kind with an empty name gives the bare prefix, such as "ProcessStep". A
        /// name such as "Order" gives "ProcessStep_Order". Any kind not handled by the switch
        /// reaches the throw after it.
        /// </summary>
        public static string GetBaseDrillDownName(DrillDownKey key)
        {
            switch (key.Kind)
            {
                case DrillDownKind.Dimension:
                    return key.DimensionId;
                case DrillDownKind.DateTime:
                    return ColumnTimeDrillDown.Names[key.Frequency];
                case DrillDownKind.SwimlaneGroup:
                    return string.IsNullOrEmpty(key.ProcessId.Name) ? "Swimlane" :
                        $"Swimlane_{key.ProcessId.Name}";
                case DrillDownKind.ProcessFilterDefinition:
                    return string.IsNullOrEmpty(key.ProcessFilterDefinitionId.Name) ? "ProcessFilter" :
                        $"ProcessFilter_{key.ProcessFilterDefinitionId.Name}";
                case DrillDownKind.ProcessStep:
                    return string.IsNullOrEmpty(key.ProcessId.Name) ? "ProcessStep" :
                        $"ProcessStep_{key.ProcessId.Name}";
                case DrillDownKind.ProcessTransition:
                    return string.IsNullOrEmpty(key.ProcessId.Name) ? "ProcessTransition" :
                        $"ProcessTransition_{key.ProcessId.Name}";
            }

            throw DrillDownKey.UnsupportedKind(key);
        }
    }
}
