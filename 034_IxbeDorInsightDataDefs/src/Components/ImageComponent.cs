using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class ImageComponent : Component
    {
        /// <summary>
        /// Where the image comes from: stored data, an URL or a record field.
        /// </summary>
        [DataMember]
        public EImageControlType ImageControlType { get; set; }

        /// <summary>
        /// The image itself when it is stored with the component.
        /// </summary>
        [DataMember]
        public byte[] ImageData { get; set; }

        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Record document and field the image is read from.
        /// </summary>
        [DataMember]
        public Guid RecordId { get; set; }

        [DataMember]
        public string RecordFieldId { get; set; }
    }
}
