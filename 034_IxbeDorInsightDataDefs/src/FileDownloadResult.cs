/*
 * Data contract returned for a file download, holding the download's id and a message list that
 * starts empty rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class FileDownloadResult
    {
        [DataMember]
        public System.Guid DownloadId { get; set; }

        [DataMember]
        public List<string> Messages { get; set; } = new List<string>();
    }
}
