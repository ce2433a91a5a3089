using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Table names read from a connection; for a web service source also the two connection
    /// objects and the authorization the reading produced, to be kept on the connection.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GetTableNameResponce
    {
        public GetTableNameResponce()
        {
        }

        public GetTableNameResponce(string[] tableNames)
        {
            TableNames = tableNames;
        }

        public GetTableNameResponce(string[] tableNames, string additionObject0, string additionObject1, WSAutorization autorizationAdditionObject = null)
            : this(tableNames)
        {
            AdditionObject = new[] { additionObject0, additionObject1 };
            AutorizationAdditionObject = autorizationAdditionObject;
        }

        [DataMember]
        public string[] TableNames { get; set; }

        [DataMember]
        public string[] AdditionObject { get; set; }

        [DataMember]
        public WSAutorization AutorizationAdditionObject { get; set; }
    }
}
