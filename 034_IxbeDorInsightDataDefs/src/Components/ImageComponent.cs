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
        /// Where the picture comes from: a fixed image, a web address or a record field.
        /// </summary>
        [DataMember]
        public EImageControlType ImageControlType { get; set; }

        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// The picture itself when it is kept in the component.
        /// </summary>
        [DataMember]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Record document and field the picture is read from.
        /// </summary>
        [DataMember]
        public Guid RecordId { get; set; }

        [DataMember]
        public string RecordFieldId { get; set; }

        /// <summary>
        /// True when the record field's value is loaded on the server (exports, cached reports).
        /// </summary>
        [DataMember]
        public bool LoadFromServer { get; set; }
    }
}
