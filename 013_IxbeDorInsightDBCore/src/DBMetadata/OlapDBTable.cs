namespace IxbeDor.Insight.DBCore
{
    using System;
    using System.Collections.Generic;
    using IxbeDor.Insight.DBCore.Sap;

    /// <summary>
    /// An OLAP cube seen as a table: its measures and dimensions as columns, sample values of its
    /// time members (display name, unique name) and, for SAP BW, the query variables.
    /// </summary>
    [Serializable]
    public class OlapDBTable : DBTable
    {
        public OlapDBTable(string name)
            : base(name)
        {
        }

        public OlapDBTable(string name, string id)
            : base(name, id)
        {
        }

        public IEnumerable<KeyValuePair<string, string>> DateValues { get; set; } = new List<KeyValuePair<string, string>>();

        public IEnumerable<SapVariable> SapVariables { get; set; }
    }
}
