/*
 * Describes one field to be pulled from a processed file: its name and data type, where to find it
 * (by position and length, by prefix and postfix, and by row with the side that counting starts
 * from), an optional filter condition with one or two operand values, and an optional column it
 * maps to. Instances are plain data, written both as XML attributes and as data contract members.
 * The constructors set only the location values that each way of finding a field needs, and leave
 * the rest at their defaults.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    [Serializable]
    [DataContract]
    public class FieldDS
    {
        [XmlAttribute]
        [DataMember]
        public EFilterType ConditionOperator
        {
            get { return _condOperator; }
            set { _condOperator = value; }
        }

        /// <summary>
        /// True only when MappingColumn holds non-blank text, because the setter below turns blank
        /// input into null.
        /// </summary>
        public bool IsMapped
        {
            get { return MappingColumn != null; }
        }

        /// <summary>
        /// Left out of XML but kept in the data contract, so after an XML round trip it reads 0.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public int Index = 0;

        [DataMember]
        [XmlAttribute]
        public string Name = null;

        [XmlAttribute]
        [DataMember]
        public DataType DataType = DataType.String;

        [XmlAttribute]
        [DataMember]
        public string DateFormat = null;

        [DataMember]
        [XmlAttribute]
        public string ConditionValue = null;

        [XmlAttribute]
        [DataMember]
        public string ConditionValue2 = null;

        [DataMember]
        [XmlAttribute]
        public string MappingColumn
        {
            get { return _mappingColumn; }
            // Normalizes the value: " Col1 " is stored as "Col1", while "" or "   " becomes null,
            // so IsMapped then reports false.
            set
            {
                _mappingColumn = value;
                if (_mappingColumn != null)
                {
                    _mappingColumn = _mappingColumn.Trim();
                    if (_mappingColumn.Length == 0) _mappingColumn = null;
                }
            }
        }

        [XmlAttribute]
        [DataMember]
        public int Position = 0;

        [XmlAttribute]
        [DataMember]
        public int Length = 0;

        [XmlAttribute]
        [DataMember]
        public string Prefix = null;

        [XmlAttribute]
        [DataMember]
        public string Postfix = null;

        [DataMember]
        [XmlAttribute]
        public HorizontalPosition CountingFrom = HorizontalPosition.Left;

        [DataMember]
        [XmlAttribute]
        public int Row = 0;

        [DataMember]
        [XmlAttribute]
        public VerticalPosition RowCountingFrom = VerticalPosition.Top;

        private EFilterType _condOperator = default(EFilterType);
        private string _mappingColumn = null;

        #region constructors

        public FieldDS() { }

        public FieldDS(string name, string prefix, string postfix)
        {
            Name = name;
            Prefix = prefix;
            Postfix = postfix;
        }

        public FieldDS(string name, string prefix, int length)
        {
            Name = name;
            Prefix = prefix;
            Length = length;
        }

        /// <summary>
        /// Takes row before position in its arguments; the three-argument position and length
        /// overload below leaves Row at 0.
        /// </summary>
        public FieldDS(string name, int row, int position, int length)
        {
            Name = name;
            Position = position;
            Length = length;
            Row = row;
        }

        public FieldDS(string name)
        {
            Name = name;
        }

        public FieldDS(string name, int position, int length)
        {
            Name = name;
            Position = position;
            Length = length;
        }

        public FieldDS(string name, DataType type)
        {
            Name = name;
            DataType = type;
        }

        #endregion constructors
    }
}
