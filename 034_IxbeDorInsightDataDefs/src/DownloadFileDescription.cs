using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A file handed to the client for download: its name, extension, content type and bytes.
    /// </summary>
    [DataContract]
    public class DownloadFileDescription
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileExt { get; set; }

        [DataMember]
        public string ContentType { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }
}
