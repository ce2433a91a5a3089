/*
 * Serializable log of one job, holding its id, status, message items and the ids of its last log
 * and error entries, for both DataContract and XML serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
	[DataContract]
	public class JobLogDS
	{
		/// <summary>
		/// Starts null and Messages exposes it directly, so the list stays null until it is
		/// assigned.
		/// </summary>
		private List<JobLogItemDS> _messages;

		public JobLogDS()
		{
		}

		public JobLogDS(long id)
		{
			JobId = id;
		}

		[DataMember]
		[XmlAttribute]
		public long JobId { get; set; }

		[DataMember]
		[XmlAttribute]
		public List<JobLogItemDS> Messages
		{
			get { return _messages; }
			set { _messages = value; }
		}

		[XmlAttribute]
		[DataMember]
		public ExecutionStatus Status { get; set; }

        [DataMember, XmlAttribute]
        public long LastLogId { get; set; }

        [XmlAttribute, DataMember]
        public long LastErrorId { get; set; }
    }
}
