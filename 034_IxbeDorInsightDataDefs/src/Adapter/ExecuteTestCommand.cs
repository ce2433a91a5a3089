using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler to start testing a document (record, metric, translation table…) of a
    /// project: its data is read with the parameters, at most ResultCount rows. The answer
    /// carries the id of the running test (TestId), polled with GetTestResult.
    /// </summary>
    [DataContract]
    public class ExecuteTestCommand : TransportCommand
    {
        public ExecuteTestCommand()
        {
        }

        public ExecuteTestCommand(Guid projectId, Guid objectId, List<ParameterContainer> parameters, int resultCount,
            string documentCategory, bool isAdvancedTest, string sql)
        {
            ProjectId = projectId;
            ObjectId = objectId;
            Parameters = parameters ?? new List<ParameterContainer>();
            ResultCount = resultCount;
            DocumentCategory = documentCategory;
            IsAdvancedTest = isAdvancedTest;
            Sql = sql;
        }

        [DataMember]
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Id of the document tested.
        /// </summary>
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public List<ParameterContainer> Parameters { get; set; } = new List<ParameterContainer>();

        [DataMember]
        public int ResultCount { get; set; }

        [DataMember]
        public string DocumentCategory { get; set; }

        [DataMember]
        public bool IsAdvancedTest { get; set; }

        /// <summary>
        /// Query text to test instead of the document's own (metric tests).
        /// </summary>
        [DataMember]
        public string Sql { get; set; }

        /// <summary>
        /// User the test runs for (encrypted with CryptoManager).
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public Guid TestId { get; set; }
    }
}
