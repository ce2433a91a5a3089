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
    /// A step of a test reported by the test runner itself (finished, cancelled); a test run
    /// ends with it.
    /// </summary>
    [DataContract]
    public class SystemExecutionArgs : TestExecutionArgs
    {
        public SystemExecutionArgs()
        {
        }

        public SystemExecutionArgs(string step, Exception ex)
            : base(step, ex, 0)
        {
        }
    }
}
