/*
 * Chooses, from a list of typed queries, the query for a database type, falling back to the query
 * with no type and throwing when neither exists.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs
{
    public static class TypedQueryHelper
    {
        public static string GetQuery(this List<TypedQuery> queries, DBCore.EDatabaseType databaseType)
        {
            // Matching uses DatabaseType, not the name. With several matches, the first in the
            // list wins.
            TypedQuery typedQuery = queries.Find(pair => pair.DatabaseType != null && pair.DatabaseType.Value == databaseType);
            
            if (typedQuery == null)
            {
                TypedQuery defaultQuery = queries.Find(pair => pair.DatabaseType == null);
                if (defaultQuery != null)
                    return defaultQuery.Query;
                
                throw new Exception("Can`t find query for default database");
            }
            
            return typedQuery.Query;
        }
    }
}
