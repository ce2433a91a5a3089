using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A message of a document check; for a name correction, the dimension and the name it was
    /// given.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MessageItem
    {
        public MessageItem()
        {
        }

        public MessageItem(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string DimensionId { get; set; }

        [DataMember]
        public string DBName { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
