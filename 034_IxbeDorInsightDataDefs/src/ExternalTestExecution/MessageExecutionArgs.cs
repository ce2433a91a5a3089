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
    /// A step of a test that only reports progress (e.g. "BeforeExecuteQuery"), not a result.
    /// </summary>
    [DataContract]
    public class MessageExecutionArgs : TestExecutionArgs
    {
        public MessageExecutionArgs()
        {
        }

        public MessageExecutionArgs(string step, Exception ex, long time, bool isProgress)
            : base(step, ex, time, isProgress)
        {
        }
    }
}
