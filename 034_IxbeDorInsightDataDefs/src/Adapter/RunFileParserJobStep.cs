using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that parses the files of batches (batch id and name).
    /// </summary>
    [DataContract]
    [Serializable]
    public class RunFileParserJobStep : ExecutionStep
    {
        private List<Tuple<Guid, string>> _batches = new List<Tuple<Guid, string>>();

        [XmlIgnore]
        public List<Tuple<Guid, string>> Batches
        {
            get { return _batches; }
            set { _batches = value ?? new List<Tuple<Guid, string>>(); }
        }

        /// <summary>
        /// Batches in the stored form (a Tuple has no parameterless constructor).
        /// </summary>
        [DataMember, XmlArray("Batches")]
        public Pair<Guid, string>[] BatchItems
        {
            get { return _batches.Select(batch => new Pair<Guid, string>(batch.Item1, batch.Item2)).ToArray(); }
            set { _batches = (value ?? new Pair<Guid, string>[0]).Select(pair => Tuple.Create(pair.First, pair.Second)).ToList(); }
        }
    }
}
