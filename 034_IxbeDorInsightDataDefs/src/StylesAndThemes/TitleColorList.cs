/*
 * Document holding a list of title color entries and a map of user properties, stored through the
 * XML document engine under the TitleColors category with an empty document builder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml,
        Category = "TitleColors",
        DocumentBuilder = typeof(EmptyDocumentBuilder))]
    public class TitleColorList : DocumentBase, IUserProperties
    {
        public TitleColorList()
        {
        }

        /// <summary>
        /// Only when isNew is true does it fill in the identity: a fresh Guid, a fixed owner id, an
        /// empty LoginDataMap and the name. With false, as with the parameterless constructor, all
        /// of these stay unset.
        /// </summary>
        public TitleColorList(bool isNew)
        {
            if (isNew)
            {
                Id = Guid.NewGuid();
                OwnerId = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}";
                UserProperties = new LoginDataMap();
                Name = "TitleColors";
            }
        }
        /// <summary>
        /// As TitleColorList(bool), then the given user properties when there are any.
        /// </summary>
        public TitleColorList(bool isNew, LoginDataMap userProperties)
            : this(isNew)
        {
            // A null map leaves whatever the first constructor set. So TitleColorList(false, null)
            // ends with UserProperties null, while TitleColorList(true, null) keeps the empty map.
            if (userProperties != null)
            {
                UserProperties = userProperties;
            }
        }

        [DataMember]
        public LoginDataMap UserProperties { get; set; }

        private List<TitleColor> _colors = new List<TitleColor>();
        [DataMember]
        public List<TitleColor> Colors
        {
            get
            {
                // Every read sorts the stored list in place by Title, using string CompareTo,
                // which is culture-sensitive. Each entry therefore needs a non-null Title, and
                // callers get the same list object, reordered. A list given to the setter stays in
                // its given order until the next read.
                _colors.Sort((a, b) => a.Title.CompareTo(b.Title));
                return _colors;
            }
            set { _colors = value; }
        }

    }
}
