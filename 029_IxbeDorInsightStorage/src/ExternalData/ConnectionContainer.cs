/*
 * Holds an open database connection together with the DataSource it belongs to and a flag supplied
 * by whoever built it; the constructor simply stores all three in public fields.
 */
using System.Data;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class ConnectionContainer
    {
        public IDbConnection _connection;
        public DataSource _source;
        public bool _created;

        public ConnectionContainer(IDbConnection connection, DataSource source, bool created)
        {
            _connection = connection;
            _source = source;
            _created = created;
        }
    }
}
