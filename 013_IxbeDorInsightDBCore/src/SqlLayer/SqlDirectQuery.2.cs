using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
   /// <summary>
   /// Represent a "query" that has been provided in plain sql format.
   /// </summary>
   /// <remarks>WARNING: No any modifications will be made to that query.</remarks>
   public sealed class SqlDirectQuery : ISQLQuery
   {
      /// <summary>
      /// Creates new instance of the object.
      /// </summary>
      /// <param name="directQuery">Plain query as a string that should be directly executed against database.</param>
      /// <param name="connectionInformation">Connection informatiom of the target databse. Used to check later whether or not the connection is suitable.</param>
      public SqlDirectQuery(string directQuery, ConnectionInformation connectionInformation)
      {
         // An empty string is refused together with null, so a stored query always has some text.
         if (String.IsNullOrEmpty(directQuery)) throw new ArgumentNullException("directQuery");
         if (connectionInformation == null) throw new ArgumentNullException("connectionInformation");
         DirectQuery = directQuery;
         ConnectionInformation = connectionInformation;
      }


      /// <summary>
      /// Raw text of current query.
      /// </summary>
      public string DirectQuery { get; }

      /// <summary>
      /// Kept only for the suitability check in GetSQL. It is never included in the output.
      /// </summary>
      private ConnectionInformation ConnectionInformation { get; }

      /// <summary>
      /// Returns collection of parameters that currently contains.
      /// </summary>
      /// <returns>Returns empty list because it doesn't cause any parameters by itselft.</returns>
      public List<SQLParameter> GetParameters()
      {
         return new List<SQLParameter>();
      }

      /// <summary>
      /// Gets sql output for query.
      /// </summary>
      /// <returns>SQL output for current environment</returns>
      public string GetSQL(QueryEnvironment environment)
      {
         if (environment == null) throw new ArgumentNullException("environment");
         // Only the database name, database type and schema flag are compared. Other connection
         // details may differ and the raw text will still be returned.
         if (ConnectionInformation.DatabaseName != environment.ConnectionInfo.DatabaseName ||
             ConnectionInformation.DatabaseType != environment.ConnectionInfo.DatabaseType ||
             ConnectionInformation.UseSchema != environment.ConnectionInfo.UseSchema)
            throw new ArgumentException(String.Format("Not suitable connection.Expected:{0}, Actual: {1}", ConnectionInformation, environment.ConnectionInfo), "environment");
         return DirectQuery;
      }

      /// <summary>
      /// Returns an empty prefix and ignores assignments, so a raw query never adds an alias prefix
      /// of its own.
      /// </summary>
      string ISQLCodeContainer.AliasNamePrefix
      {
         [DebuggerStepThrough]
         get { return String.Empty; }

         set { }
      }

      void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         visitor.VisitDirectQueryValue(this);
      }

      TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
      {
         if (visitor == null) throw new ArgumentNullException("visitor");
         return visitor.VisitDirectQueryValue(this, context);
      }
   }
}
