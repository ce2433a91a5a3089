using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    /// <summary>
    /// The transformation step of a test: a row as read (in record order) and the record values
    /// made from it (null when the transformation failed).
    /// </summary>
    [DataContract]
    public class TestTransformExecutionArgs : TestExecutionArgs
    {
        public TestTransformExecutionArgs()
        {
        }

        public TestTransformExecutionArgs(string step, Exception ex, object[] rawData, object[] transformedData, long time)
            : base(step, ex, time)
        {
            RawData = rawData;
            TransformedData = transformedData;
        }

        [DataMember]
        public object[] RawData { get; set; }

        [DataMember]
        public object[] TransformedData { get; set; }
    }
}
