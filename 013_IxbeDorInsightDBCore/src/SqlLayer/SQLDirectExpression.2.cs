using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
   /// <summary>
   /// Represent a database expression that should be directly passed to the executing database and does not require any modifications.
   /// </summary>
   /// <remarks>
   /// WARNING: Use it only if you are confident that the output of applied expression will be valid in any possible database case
   /// </remarks>
   [DebuggerDisplay("{DebuggerDisplay}")]
   public sealed class SQLDirectExpression : ISQLExpression
   {
      /// <summary>
      /// Used only as the initial capacity of the per-type dictionary, so it can hold one entry for
      /// every database type without resizing.
      /// </summary>
      private static readonly int DatabaseTypesCount = Enum.GetValues(typeof(EDatabaseType)).Length;

      /// <summary>
      /// Contains SQL fragments for all suitable database types.
      /// </summary>
      public ReadOnlyDictionary<EDatabaseType, string> Expressions { get; }

      /// <summary>
      /// SQL for default database type. It's a last option when <see cref="Expressions"/> doesn't contain suitable database type.
      /// </summary>
      public string DefaultExpression { get; }

      /// <summary>
      /// Creates expression with only one expression passed as default. Use only for specific cases when target database type is known and unlikely to be changed.
      /// </summary>
      /// <param name="defaultExpression">Expression that'll be used in all cases.</param>
      public SQLDirectExpression(string defaultExpression)
      {
         Expressions = Sequence.EmptyReadOnlyDictionary<EDatabaseType, string>();
         // A null default is stored as an empty string, so GetSQL never hands null to the caller.
         DefaultExpression = defaultExpression ?? String.Empty;
      }

      /// <summary>
      /// Creates expression with sql for multiple types of databases.
      /// </summary>
      /// <param name="expressions">Sequence of pairs where each value represent SQL expression and key expression database type.</param>
      /// <param name="defaultExpression">Default expression that'll be used in case current database type is not found.</param>
      public SQLDirectExpression(IEnumerable<KeyValuePair<EDatabaseType, string>> expressions, string defaultExpression = null)
      {
         if (expressions == null) throw new ArgumentNullException("expressions");
         // The conversion to a dictionary does not drop repeated keys, so two pairs for the same
         // database type may fail here instead of one of them winning.
         Expressions = expressions.ToDictionary().AsReadOnly();
         DefaultExpression = defaultExpression ?? String.Empty;
      }

      /// <summary>
      /// Creates expression with sql vor multiple types of databases.
      /// </summary>
      /// <param name="expressions">Sequence of pairs where each value represent SQL expression and key expression database type.
      /// Pair with <c>Key=null</c> considered as a default expressions that'll be used in case current database type is not found.</param>
      public SQLDirectExpression(IEnumerable<Pair<EDatabaseType?, string>> expressions)
      {
         if (expressions == null) throw new ArgumentNullException("expressions");

         // Unlike the other constructor, repeats are tolerated here: for each database type the
         // first pair wins, and later pairs with the same key are ignored.
         var innerDictionary = new Dictionary<EDatabaseType, string>(DatabaseTypesCount);
         var defaultExpression = (string)null;
         var defaultSpecified = false;
         foreach (var pair in expressions)
         {
            if (!pair.First.HasValue)
            {
               // Only the first pair with a null key becomes the default. A later null-keyed pair
               // is skipped even if the first one carried a null string.
               if (!defaultSpecified)
               {
                  defaultSpecified = true;
                  defaultExpression = pair.Second;
               }
            }
            else
            {
               if (!innerDictionary.ContainsKey(pair.First.Value))
               {
                  innerDictionary.Add(pair.First.Value, pair.Second);
               }
            }
         }

         Expressions = innerDictionary.AsReadOnly();
         DefaultExpression = defaultExpression ?? String.Empty;
      }

      private String DebuggerDisplay
      {
         // Shows an arbitrary per-type fragment when any exist and falls back to the default, so
         // what the debugger shows may not match the SQL for the current connection.
         get { return Expressions.Values.FirstOrDefault() ?? DefaultExpression; }
      }

      #region ISQLExpression Members

      /// <summary>
      /// Gets sql output for expression.
      /// </summary>
      /// <returns>SQL output for current environment</returns>
      public string GetSQL(QueryEnvironment environment)
      {
         if (environment == null) throw new ArgumentNullException("environment");
         // The default is used when the current database type has no entry. The final null check
         // covers a per-type entry whose value was itself null.
         return Expressions.GetValueOrDefault(environment.ConnectionInfo.DatabaseType, DefaultExpression) ?? String.Empty;
      }

      /// <summary>
      /// Returns collection of parameters that currently contains.
      /// </summary>
      /// <returns>Returns empty list because it doesn't cause any parameters by itselft.</returns>
      public List<SQLParameter> GetParameters()
      {
         return new List<SQLParameter>();
      }

      #endregion

      void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         visitor.VisitDirectExpressionValue(this);
      }

      TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         return visitor.VisitDirectExpressionValue(this, context);
      }

      /// <summary>
      /// Prefix that is used to distinguish the underlying column alias in case of absence of explicit column alias in case it's expression based.
      /// </summary>
      public string AliasNamePrefix { get; set; } = "Direct";
   }
}
