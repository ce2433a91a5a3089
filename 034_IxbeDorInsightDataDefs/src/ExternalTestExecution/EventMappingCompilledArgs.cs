/*
 * Records the compile step of a record mapping under the fixed step name "RecordMappingCompilled",
 * with an optional exception and the elapsed time.
 */
using System;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    public class EventMappingCompilledArgs : TestExecutionArgs
    {
        public EventMappingCompilledArgs()
        {
        }

        public EventMappingCompilledArgs(Exception e, long time) : base("RecordMappingCompilled", e,time)
        {
        }

        public EventMappingCompilledArgs(long time)
            : base("RecordMappingCompilled", null, time)
        {
        }
    }
}
