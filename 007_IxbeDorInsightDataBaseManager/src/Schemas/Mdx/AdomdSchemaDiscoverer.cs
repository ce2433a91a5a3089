/*
 * Implements MDX schema discovery over an open ADOMD.NET connection. Each request converts the
 * restrictions into an AdomdRestrictionCollection and runs a schema rowset query. The rows of the
 * first returned table are wrapped as IMdxSchemaRow. Disposing the discoverer disposes the
 * connection it was given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AnalysisServices.AdomdClient;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Mdx
{

    public sealed class AdomdSchemaDiscoverer : IMdxSchemaDiscoverer
    {
        public AdomdSchemaDiscoverer(AdomdConnection connection)
        {
            if (connection == null) {
                throw new ArgumentNullException("connection");
            }
            Connection = connection;
        }

        AdomdConnection Connection { get; }

        public ICollection<IMdxSchemaRow> GetSchemaDataSet(string schemaName, MdxSchemaRestrictions restrictions = null)
        {
            if (schemaName == null) {
                throw new ArgumentNullException("schemaName");
            }
            // Only the first table of the returned DataSet is used. ToList wraps every row before
            // returning.
            var values = Connection.GetSchemaDataSet(schemaName, AdomdRestrictions(restrictions))
                .Tables[0].Rows.Cast<DataRow>().Select(delegate(DataRow item) {
                    return (IMdxSchemaRow)new MdxSchemaDataRow(item);
                });
            return values.ToList();
        }

        /// <summary>
        /// Null restrictions become an empty collection. Only restrictions with non-empty values
        /// reach the query, because MdxSchemaRestrictions enumerates only those.
        /// </summary>
        static AdomdRestrictionCollection AdomdRestrictions(MdxSchemaRestrictions restrictions)
        {
            var values = new AdomdRestrictionCollection();
            if (restrictions != null) {
                foreach (KeyValuePair<string, string> keyValuePair in restrictions) {
                    values.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
            return values;
        }

        public void Dispose()
        {
            Connection?.Dispose();
        }

        sealed class MdxSchemaDataRow : IMdxSchemaRow
        {
            public MdxSchemaDataRow(DataRow row)
            {
                if (row == null) {
                    throw new ArgumentNullException("row");
                }
                Row = row;
            }

            DataRow Row { get; }

            /// <summary>
            /// Uses the DataRow column indexer, so asking for a column that is not in the rowset
            /// throws.
            /// </summary>
            public object Get(string name) => Row[name];
        }
    }
}
