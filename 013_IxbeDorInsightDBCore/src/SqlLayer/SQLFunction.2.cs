/*
 * Builds the SQL for a named function call from a template looked up per database type, and can
 * turn it into a windowed call with PARTITION BY and ORDER BY parts. GetSQL renders each argument,
 * passes them to the template, and then wraps the result with the window clause if either
 * windowing list has items. GetParameters gathers parameters from the arguments first, then the
 * partition items, then the order items, so their order follows that layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
   [DebuggerDisplay("{_name}")]
   public sealed class SQLFunction : SQLBaseQuery, ISQLQuery, ICloneable
   {
      private readonly string _name;
      private bool _distinctBeforeFirstParameter = false;
      
      public readonly List<ISQLExpression> Arguments = new List<ISQLExpression>();
      public readonly List<ISQLExpression> PartitionBy = new List<ISQLExpression>();
      public readonly List<OrderByItem> OrderBy = new List<OrderByItem>();

      public SQLFunction(String name, params ISQLExpression[] arguments)
      {
         _name = name;
         Arguments.AddRange(arguments);
      }

      public String GetSQL(QueryEnvironment environment)
      {
         // Functions are matched by name and database type name; if no template exists for that
         // pair, the method falls through to the InvalidQueryException at the end.
         if (QueryTemplateLoader.Instance.ContainsSQLFunction(_name, environment.ConnectionInfo.DatabaseTypeName))
         {
            var arguments = new List<string>();
            for (int i = 0; i < Arguments.Count; i++)
            {
               var argument = Arguments[i].GetSQL(environment);
               // DISTINCT is put only in front of the first argument's rendered text, before the
               // template sees it, so a single argument x reaches the template as "DISTINCT x".
               if (i == 0 && _distinctBeforeFirstParameter)
               {
                  argument = "DISTINCT " + argument;
               }
               arguments.Add(argument);
            }
            var functionSql = QueryTemplateLoader.Instance.GetFunctionRepresentation(_name, environment.ConnectionInfo.DatabaseTypeName, arguments);

            // With no partition or order items, the template output is returned unchanged.
            var areWindowingPartsPresent = (PartitionBy.Count > 0) || (OrderBy.Count > 0);
            if (!areWindowingPartsPresent)
            {
               return functionSql;
            }

            var sb = new StringBuilder(functionSql);
            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
            {
               // For MySql5 the last character of the template output is overwritten with a space
               // instead of opening an OVER clause, and the ")" appended at the end closes it
               // again: "F(a)" becomes "F(a " and then "F(a PARTITION BY b)".
               sb.Replace(')', ' ', sb.Length - 1, 1);
            }
            else
            {
               sb.Append(" OVER (");
            }

            var isPartitionClausePresent = PartitionBy.Count > 0;
            if (isPartitionClausePresent)
            {
               sb.Append("PARTITION BY ");

               SQLHelper.PrintList(sb, PartitionBy, environment, ", ", String.Empty);
            }

            // Items whose DbType the connection cannot sort by are dropped, but items typed as
            // Object are always kept. If every item is dropped, no ORDER BY is written.
            var filteredOrderBys = OrderBy.FindAll((item) => (item.DbType == DbType.Object) || DBManager.CanOrderBy(environment.ConnectionInfo, item.DbType));
            if (filteredOrderBys.Count > 0)
            {
               // The space separator is written only when a PARTITION BY part came before it.
               if (isPartitionClausePresent)
                  sb.Append(" ");

               sb.Append("ORDER BY ");

               SQLHelper.PrintList(sb, filteredOrderBys, environment, ", ", String.Empty);
            }

            // This closes either the OVER ( opened above or, for MySql5, the call whose closing
            // parenthesis was overwritten.
            sb.Append(")");

            return sb.ToString();
         }

         throw new InvalidQueryException(string.Format("Can't get function definition. SQL Function '{0}' is absent in {1}", _name, "QueryTemplates.xml"));
      }

      public List<SQLParameter> GetParameters()
      {
         List<SQLParameter> parameters = new List<SQLParameter>();

         parameters.AddRange(SQLHelper.GetParameters(Arguments));
         parameters.AddRange(SQLHelper.GetParameters(PartitionBy));
         // Order items marked as an index add no parameters; only expression-based items
         // contribute theirs.
         parameters.AddRange(OrderBy.Where(item => !item.IsIndex).SelectMany(item => item.Expression.GetParameters()));

         return parameters;
      }

      public Object Clone()
      {
         // The lists are copied, but the argument, partition and order items themselves are shared
         // with the original. DistinctBeforeFirstParameter is copied.
         SQLFunction sqlFunction = new SQLFunction(_name, Arguments.ToArray());
         sqlFunction._distinctBeforeFirstParameter = _distinctBeforeFirstParameter;

         sqlFunction.PartitionBy.AddRange(PartitionBy);
         sqlFunction.OrderBy.AddRange(OrderBy);

         return sqlFunction;
      }

      public String Name
      {
         get { return _name; }
      }

      public override String AliasNamePrefix
      {
         get { return _name; }
      }

      public bool DistinctBeforeFirstParameter
      {
         get { return _distinctBeforeFirstParameter; }
         set { _distinctBeforeFirstParameter = value; }
      }

      protected override void AcceptVisitor(SqlLayerVisitor visitor)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         visitor.VisitFunctionValue(this);
      }

      protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         return visitor.VisitFunctionValue(this, context);
      }
   }
}
