using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that runs file download tasks (task id and name).
    /// </summary>
    [DataContract]
    [Serializable]
    public class RunFtpDownloaderTaskStep : ExecutionStep
    {
        private List<Tuple<Guid, string>> _tasks = new List<Tuple<Guid, string>>();

        [XmlIgnore]
        public List<Tuple<Guid, string>> Tasks
        {
            get { return _tasks; }
            set { _tasks = value ?? new List<Tuple<Guid, string>>(); }
        }

        /// <summary>
        /// Tasks in the stored form (a Tuple has no parameterless constructor).
        /// </summary>
        [DataMember, XmlArray("Tasks")]
        public Pair<Guid, string>[] TaskItems
        {
            get { return _tasks.Select(task => new Pair<Guid, string>(task.Item1, task.Item2)).ToArray(); }
            set { _tasks = (value ?? new Pair<Guid, string>[0]).Select(pair => Tuple.Create(pair.First, pair.Second)).ToList(); }
        }
    }
}
