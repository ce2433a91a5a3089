using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// The folder path of a document: the names of its folders from the root down.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FullPathItem
    {
        private List<string> _folders = new List<string>();

        [DataMember]
        public Guid DocumentId { get; set; }

        [DataMember]
        public List<string> Folders
        {
            get { return _folders; }
            set { _folders = value ?? new List<string>(); }
        }
    }
}
