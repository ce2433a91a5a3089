/*
 * Plain field holder for a document id, an optional time, a second time and a connection name.
 */
using System;

namespace IxbeDor.Insight.DashboardServer
{
    public class MultiConnectionContainer
    {
        public Guid DocumentId;
        public DateTime? Time;
        public DateTime Second;
        public string Connection;

    }
}
