using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// The rows a direct query returned, or the message of the error it raised
    /// (HtmlDataService.ExecuteQuery).
    /// </summary>
    [DataContract]
    public class QueryExecutionResult
    {
        [DataMember]
        public List<object[]> Results { get; set; }

        [DataMember]
        public string ExceptionMessage { get; set; }
    }
}
