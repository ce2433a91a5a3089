using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    /// <summary>
    /// The colour a title (a series or dimension value) is always drawn in.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TitleColor
    {
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Colour as "#AARRGGBB" text.
        /// </summary>
        [DataMember]
        public string Color { get; set; }
    }
}
