/*
 * Describes a shape query for a map layer. GeoShapeColumns holds the optional SQL expressions a
 * shape row can expose, and GeoShapeQuery bundles them with the SELECT that produces them, the
 * source table and related query results. Aliases rebinds each column expression to the SELECT
 * through Reference, so the columns can be named from outside that query. GetColumns flattens a
 * column set into an array, skipping unset slots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Every slot is optional. An unset slot stays null, Convert carries it over as null, and
    /// GetColumns leaves it out.
    /// </summary>
    internal sealed class GeoShapeColumns
    {
        public ISqlExpression Id { get; set; }
        public ISqlExpression Name { get; set; }
        public ISqlExpression Code { get; set; }
        public ISqlExpression CenterX { get; set; }
        public ISqlExpression CenterY { get; set; }
        public ISqlExpression Center { get; set; }
        public ISqlExpression X1 { get; set; }
        public ISqlExpression Y1 { get; set; }
        public ISqlExpression X2 { get; set; }
        public ISqlExpression Y2 { get; set; }
        public ISqlExpression Scale { get; set; }
        public ISqlExpression Geometry { get; set; }
        public ISqlExpression Geometry1 { get; set; }
        public ISqlExpression Geometry2 { get; set; }
        public ISqlExpression Geometry3 { get; set; }
        public ISqlExpression Key { get; set; }
        public ISqlExpression Value { get; set; }

        /// <summary>
        /// Returns a new set whose expressions are each referenced through parent; this instance is
        /// left unchanged.
        /// </summary>
        public GeoShapeColumns Alias(ISqlCode parent)
        {
            return Convert(this, item => item.Reference(parent));
        }

        public static GeoShapeColumns Convert(GeoShapeColumns value, Func<ISqlExpression, ISqlExpression> converter)
        {
            // The converter is checked before the value. A null converter throws even when the
            // value is null, while a null value with a valid converter returns null.
            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            if (value == null)
            {
                return null;
            }

            // Wraps the converter so it is never called with null; null slots stay null in the
            // copy.
            Func<ISqlExpression, ISqlExpression> convert = item => item == null ? null : converter(item);
            return new GeoShapeColumns
                   {
                       Id = convert(value.Id),
                       Name = convert(value.Name),
                       Code = convert(value.Code),
                       CenterX = convert(value.CenterX),
                       CenterY = convert(value.CenterY),
                       Center = convert(value.Center),
                       X1 = convert(value.X1),
                       Y1 = convert(value.Y1),
                       X2 = convert(value.X2),
                       Y2 = convert(value.Y2),
                       Scale = convert(value.Scale),
                       Geometry = convert(value.Geometry),
                       Geometry1 = convert(value.Geometry1),
                       Geometry2 = convert(value.Geometry2),
                       Geometry3 = convert(value.Geometry3),
                       Key = convert(value.Key),
                       Value = convert(value.Value)
                   };
        }

        public ISqlExpression[] GetColumns()
        {
            // Capacity 9 is only an initial size. All seventeen slots can be added, and the list
            // grows as needed.
            List<ISqlExpression> columns = new List<ISqlExpression>(9);
            Action<ISqlExpression> add = expr =>
                                         {
                                             if (expr != null)
                                             {
                                                 columns.Add(expr);
                                             }
                                         };
            // The order of these calls fixes the order of the returned array, and null slots are
            // skipped. For example, with only Id, Name and Geometry set, the result is [Id, Name,
            // Geometry].
            add(Id);
            add(Name);
            add(Code);
            add(CenterX);
            add(CenterY);
            add(Center);
            add(X1);
            add(Y1);
            add(X2);
            add(Y2);
            add(Scale);
            add(Geometry);
            add(Geometry1);
            add(Geometry2);
            add(Geometry3);
            add(Key);
            add(Value);
            return columns.ToArray();
        }
    }

    internal sealed class GeoShapeQuery : IQuerySource<SqlSelect>
    {
        public GeoShapeQuery(Guid layerId, SqlSelect query, SqlTable table, GeoShapeColumns columns, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            // The query, table and columns are required. The layerId and queries arguments are not
            // checked here.
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            LayerId = layerId;
            Select = query;
            GeoTable = table;
            Columns = columns;
            Queries = queries.ToReadOnlyList();
        }

        public Guid LayerId { get; }

        public SqlSelect Select { get; }

        public SqlTable GeoTable { get; }

        public GeoShapeColumns Columns { get; }

        public GeoShapeColumns Aliases()
        {
            // Each call builds a fresh column set referenced through Select; Columns itself is not
            // modified.
            return Columns.Alias(Select);
        }

        /// <summary>
        /// Through the IQuerySource interface, this query is exposed as the SELECT that produces
        /// the shape rows.
        /// </summary>
        SqlSelect IQuerySource<SqlSelect>.Query => Select;

        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
    }
}
