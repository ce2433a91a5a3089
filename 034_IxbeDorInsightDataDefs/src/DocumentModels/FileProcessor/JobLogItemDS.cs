/*
 * Holds a single timestamped message, marked for both XML and data-contract serialization so
 * either serializer can write its time and text.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    [DataContract]
    public class JobLogItemDS
    {
        private DateTime time;
        private string message;

        public JobLogItemDS(DateTime time, string mes)
        {
            Time = time;
            Message = mes;
        }

        /// <summary>
        /// As XML attributes, Time and Message are written on the item's own element rather than as
        /// child elements.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public DateTime Time { get => time; set => time = value; }

        [XmlAttribute]
        [DataMember]
        public string Message { get => message; set => message = value; }
    }
}
