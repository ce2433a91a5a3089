/*
 * Describes one remote loader: its id, host, port and a time are fixed at construction, while the
 * management proxy, tenant-or-project label and list of executed tasks can be set later.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.Scheduler
{
    public class RemoteLoader
    {
        private readonly string _id;
        private readonly string _host;
        private readonly int _port;
        private string _tenantOrProject;
        private readonly DateTime _time;
        private AdapterManagementProxy _link;
        private List<TaskItem> _executedTasks = new List<TaskItem>();

        public RemoteLoader(string id, string host, int port, DateTime time)
        {
            _id = id;
            _host = host;
            _port = port;
            _time = time;
        }

        public AdapterManagementProxy Link
        {
            get => _link;
            set => _link = value;
        }

        public string Host => _host;

        public int Port => _port;

        public string Id => _id;

        public string TenantOrProject
        {
            get => _tenantOrProject;
            set => _tenantOrProject = value;
        }

        /// <summary>
        /// Starts as an empty list; the getter returns the same instance, so callers can add tasks
        /// in place, and the setter replaces it.
        /// </summary>
        public List<TaskItem> ExecutedTasks
        {
            get => _executedTasks;
            set => _executedTasks = value;
        }
    }
}
