using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DebuggerDisplay("{Id}")]
    [Serializable]
#if !_NET_35_
    [DataContract]
#endif
    [XmlInclude(typeof(DataSourceWSField))] // support for web service field
    [XmlInclude(typeof(DataSourceWSComplexField))] // support for web service complex field
    [XmlInclude(typeof(DataSourceOlapField))] // support for olap field
    [XmlInclude(typeof(DataSourceOlapFieldList))] // support for olap field lists
#if !_NET_35_
    [KnownType(typeof(DataSourceWSField))]
    [KnownType(typeof(DataSourceWSComplexField))]
    [KnownType(typeof(DataSourceOlapField))]
    [KnownType(typeof(DataSourceOlapFieldList))]
#endif
    public class DataSourceField : IDBField
    {
        #region Private Fields...
        private string _id;
        private ETypeKind? _type;
        private int _length;
        #endregion

        #region Constructor...
        public DataSourceField(string id)
        {
            Id = id;
        }

        public DataSourceField()
        {
        }

        public DataSourceField(string id, ETypeKind? type)
        {
            Id = id;
            Type = type;
        }
        #endregion

        #region Public Properties...
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute]
#if !_NET_35_
        [DataMember]
#endif
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlIgnore]
        public virtual string DBName => Id;

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
#if !_NET_35_
        [DataMember]
#endif
        [XmlElement]
        public ETypeKind? Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool ShouldSerializeType => Type.HasValue;

        /// <summary>
        /// Gets the length of the type max.
        /// </summary>
        /// <value>The length of the type max.</value>
        [XmlAttribute]
#if !_NET_35_
        [DataMember]
#endif
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }
        #endregion Properties..

        #region Object Members

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return DBName;
        }
        #endregion
    }
}
