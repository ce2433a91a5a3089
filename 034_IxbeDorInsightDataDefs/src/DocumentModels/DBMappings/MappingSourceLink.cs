/*
 * Links a source field name to a target record item, optionally through a named transformation,
 * and can be serialized both as XML attributes and as a data contract. Setting TargetItem raises
 * TargetItemChanging with the incoming value before the backing field is overwritten.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    [Serializable]
    [DebuggerDisplay("{SourceField}->{TargetItem}")]
    [DataContract]
    public class MappingSourceLink
    {
        #region Constructors

        public MappingSourceLink()
        {
        }

        /// <summary>
        /// Assigns the fields directly, so constructing a link never raises TargetItemChanging.
        /// </summary>
        public MappingSourceLink(string sourceField, string targetItem)
        {
            _sourceField = sourceField;
            _targetItem = targetItem;
        }

        #endregion

        #region Public properties

        private string _sourceField;
        [XmlAttribute, DataMember]
        public string SourceField
        {
            [DebuggerStepThrough]
            get { return _sourceField; }
            set { _sourceField = value; }
        }

        private string _targetItem;
        /// <summary>
        /// In XML this value is written under the attribute name RecordItem, not TargetItem.
        /// </summary>
        [XmlAttribute("RecordItem"), DataMember]
        public string TargetItem
        {
            get { return _targetItem; }

            set
            {
                // Raised first, so a handler can compare the new value in the event args with the
                // value TargetItem still returns through the sender.
                OnTargetItemChanging(value);
                _targetItem = value;
            }
        }

        /// <summary>
        /// Function applied to the source field before it is mapped (e.g. "SUM", "COUNT UNIQUE");
        /// null when the value is taken as it is.
        /// </summary>
        [XmlAttribute, DataMember]
        public string Transformation { get; set; }

        public bool HasTransformation()
        {
            // Null and empty strings both count as having no transformation.
            return !string.IsNullOrEmpty(Transformation);
        }

        public event System.EventHandler<DataEventArgs<string>> TargetItemChanging;

        protected virtual void OnTargetItemChanging(string newValue)
        {
            // When no handler is subscribed, no event args are created and nothing is raised.
            if (TargetItemChanging != null)
            {
                var args = new DataEventArgs<string>(newValue);
                TargetItemChanging(this, args);
            }
        }

        #endregion
    }
}
