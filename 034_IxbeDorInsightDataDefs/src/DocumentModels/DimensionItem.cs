using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// One field of a record, metric or translation table: its id, column name, type and the
    /// roles it plays (key, display, index, overwrite...).
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(MetricDimensionItem))]
    [XmlInclude(typeof(MetricDimensionItem))]
    public class DimensionItem : IDBField, IDBName, ICheckDocument
    {
        private string _id;

        public DimensionItem()
        {
        }

        /// <summary>
        /// A metric checks each of its dimensions before it is saved (Metric.CheckDocument); a
        /// dimension has no errors of its own: duplicate ids and column names are found by the
        /// document that holds them.
        /// </summary>
        public List<DocumentErrorArgs> CheckDocument(IDocumentStorage repository)
        {
            return new List<DocumentErrorArgs>();
        }

        /// <summary>
        /// Copies every setting of the source item; references are shared, not cloned.
        /// </summary>
        public DimensionItem(DimensionItem source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            _id = source._id;
            DBName = source.DBName;
            DisplayName = source.DisplayName;
            Type = source.Type;
            Length = source.Length;
            Purpose = source.Purpose;
            KeyField = source.KeyField;
            DisplayField = source.DisplayField;
            CategoryField = source.CategoryField;
            IndexField = source.IndexField;
            IndexName = source.IndexName;
            OverwriteField = source.OverwriteField;
            SeparateDateRangeByOverwriteDimension = source.SeparateDateRangeByOverwriteDimension;
            URLField = source.URLField;
            HtmlEncode = source.HtmlEncode;
            IsEditable = source.IsEditable;
            TemplateParameter = source.TemplateParameter;
            Converter = source.Converter;
            Filter = source.Filter;
            TranslationTable = source.TranslationTable;
            ResultFormat = source.ResultFormat;
            ProcessProperties = source.ProcessProperties;
            MaskFunction = source.MaskFunction;
            MdxTextProperty = source.MdxTextProperty;
            MdxDisplayType = source.MdxDisplayType;
        }

        /// <summary>
        /// Raised before the Id changes; e.Data holds the new Id.
        /// </summary>
        public event EventHandler<DataEventArgs<string>> IdChanging;

        [DataMember, XmlAttribute]
        public string Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    IdChanging?.Invoke(this, new DataEventArgs<string>(value));
                }
                _id = value;
            }
        }

        [DataMember, XmlAttribute]
        public string DBName { get; set; }

        [DataMember, XmlAttribute]
        public string DisplayName { get; set; }

        [DataMember, XmlAttribute]
        public ETypeKind Type { get; set; }

        [XmlIgnore]
        ETypeKind? IDBField.Type
        {
            get { return Type; }
            set { Type = value.GetValueOrDefault(); }
        }

        /// <summary>
        /// Column length of a string field; 0 means the default length.
        /// </summary>
        [DataMember, XmlAttribute]
        public int Length { get; set; }

        [DataMember, XmlAttribute]
        public DimensionPurpose Purpose { get; set; }

        [DataMember, XmlAttribute]
        public bool KeyField { get; set; }

        [DataMember, XmlAttribute]
        public bool DisplayField { get; set; }

        [DataMember, XmlAttribute]
        public bool CategoryField { get; set; }

        [DataMember, XmlAttribute]
        public bool IndexField { get; set; }

        [DataMember, XmlAttribute]
        public string IndexName { get; set; }

        [DataMember, XmlAttribute]
        public bool OverwriteField { get; set; }

        [DataMember, XmlAttribute]
        public bool SeparateDateRangeByOverwriteDimension { get; set; }

        [DataMember, XmlAttribute]
        public bool URLField { get; set; }

        [DataMember, XmlAttribute]
        public bool HtmlEncode { get; set; }

        [DataMember, XmlAttribute]
        public bool IsEditable { get; set; }

        [DataMember, XmlAttribute]
        public bool TemplateParameter { get; set; }

        [DataMember, XmlAttribute]
        public EBinaryConverterer Converter { get; set; }

        [DataMember]
        public InsightObjectReference<Filter> Filter { get; set; }

        [DataMember]
        public DocumentReference<TranslationTable> TranslationTable { get; set; }

        [DataMember]
        public InsightObjectReference<Format> ResultFormat { get; set; }

        [DataMember]
        public ProcessPropertyReference[] ProcessProperties { get; set; }

        /// <summary>
        /// SQL function the field's values are passed through when shown to users who may not
        /// see them in clear.
        /// </summary>
        [DataMember, XmlAttribute]
        public string MaskFunction { get; set; }

        [XmlIgnore]
        public bool HasMaskFunction
        {
            get { return !string.IsNullOrEmpty(MaskFunction); }
        }

        [DataMember, XmlAttribute]
        public string MdxTextProperty { get; set; }

        [DataMember, XmlAttribute]
        public OlapDimensionDisplayType MdxDisplayType { get; set; }

        /// <summary>
        /// A copy of the item (see the copy constructor).
        /// </summary>
        public DimensionItem Clone()
        {
            return new DimensionItem(this);
        }

        public override string ToString()
        {
            return DisplayName ?? Id;
        }

    }
}
