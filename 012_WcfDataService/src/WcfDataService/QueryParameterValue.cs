/*
 * Data contract carrying a named query parameter whose value is typed only as object.
 */
using System.Data.SqlClient;
using IxbeDor.Insight.DataDefs.DataService;
using HtmlAgilityPack;
using System.Runtime.Serialization;

namespace WcfDataService
{
    [DataContract]
    public class QueryParameterValue
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }
    }
}
