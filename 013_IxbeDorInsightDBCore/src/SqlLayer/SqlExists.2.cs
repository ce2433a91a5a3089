using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
   /// <summary>
   /// Represents a check on existance of select query results.
   /// </summary>
   [DebuggerDisplay("{Negative ? \"NOT EXISTS\" : \"EXISTS\", nq}")]
   public sealed class SqlExists : ISQLExpression
   {
      private string _aliasNamePrefix = "e";
      private const string SymbolExists = "EXISTS";
      private const string SymbolNotExists = "NOT EXISTS";

      /// <summary>
      /// Creates new instance of the object.
      /// </summary>
      /// <param name="select">Inner query to check existance of.</param>
      /// <param name="negative">Determines whether or not the results of the check should be inverted.</param>
      public SqlExists(Select select, bool negative = false)
      {
         if (select == null) throw new ArgumentNullException("select");
         Select = select;
         Negative = negative;
      }

      /// <summary>
      /// Inner query to check existance of.
      /// </summary>
      public Select Select { get; private set; }

      /// <summary>
      /// Determines whether or not the results of the check should be inverted.
      /// </summary>
      public bool Negative { get; private set; }

      /// <summary>
      /// Gets sql output for query.
      /// </summary>
      /// <returns>SQL output for current environment</returns>
      public string GetSql(QueryEnvironment environment)
      {
         // No null check on environment is made here, unlike the direct types. Whatever the
         // builder does with null decides the outcome.
         var sqlBuilder = new SqlTextBuilder(environment);
         var symbol = Negative ? SymbolNotExists : SymbolExists;
         // The inner select is written after the keyword and a space, giving for example "NOT
         // EXISTS " followed by the indented sub-select.
         sqlBuilder.Text(symbol).Space().SqlIndented(Select, true, true, true);
         return sqlBuilder.ToString();
      }

      /// <summary>
      /// Returns collection of parameters that currently contains.
      /// </summary>
      public List<SQLParameter> GetParameters()
      {
         // Parameters come only from the inner select, because the EXISTS wrapper adds none of its
         // own.
         return Select.GetParameters();
      }

      string ISQLCodeContainer.GetSQL(QueryEnvironment environment)
      {
         return GetSql(environment);
      }

      string ISQLCodeContainer.AliasNamePrefix
      {
         [DebuggerStepThrough]
         get { return _aliasNamePrefix; }

         set { _aliasNamePrefix = value; }
      }

      void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         visitor.VisitExistsValue(this);
      }

      TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         return visitor.VisitExistsValue(this, context);
      }
   }
}
