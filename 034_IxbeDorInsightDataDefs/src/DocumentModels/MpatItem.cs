/*
 * Describes one stored slice of a dimension holder: a database name, a time scale and the ids of
 * extra dimensions to keep. GetItemsHolderWrapper applies that description to a template holder.
 * It produces a wrapper that keeps the template's identity, takes this item's DBName and holds a
 * filtered selection of the template's items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{

    [Serializable]
    [DataContract]
    public class MpatItem
    {
        private List<string> _dimensionIds = new List<string>();
        private string _dbName = string.Empty;
        private Guid _id;
        private ETimeInterval _scale;

        [DataMember]
        [XmlAttribute]
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string DBName
        {
            get { return _dbName; }
            set
            {
                // DBName and DimensionIds both reject null in their setters, and DBName starts as
                // an empty string rather than null.
                if (value == null)
                    throw new System.ArgumentNullException("value");
                _dbName = value;
            }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(ETimeInterval.Default)]
        public ETimeInterval Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        [DataMember]
        [XmlArray]
        public List<string> DimensionIds
        {
            get { return _dimensionIds; }
            set
            {
                if (value == null) throw new System.ArgumentNullException("value");
                _dimensionIds = value;
            }
        }

        /// <summary>
        /// Keeps each template item whose purpose is Time, Value or Weight, whose Id equals an
        /// entry in DimensionIds, or that has a Filter, in template order. For example, with
        /// DimensionIds ["Region"], an item with Id "Region" is kept whatever its purpose, and an
        /// unfiltered "Product" item of another purpose is dropped. The template must be non-null
        /// because its Items are read.
        /// </summary>
        public IDimensionItemsHolder GetItemsHolderWrapper(IDimensionItemsHolder template)
        {
            var holderWrapper = new DimensionItemsHolderWrapper();
            holderWrapper.BaseDocument = template;
            holderWrapper.DBName = DBName;
            holderWrapper.Items.AddRange(template.Items.Where(item => item.Purpose == DimensionPurpose.Time ||
                                                    item.Purpose == DimensionPurpose.Value ||
                                                    item.Purpose == DimensionPurpose.Weight ||
                                                    DimensionIds.FirstOrDefault(s => s.Equals(item.Id)) != null ||
                                                    item.Filter!=null));
            return holderWrapper;
        }
    }
}
