/*
 * Describes one table column for DataContract serialization: its name, DbType, optional length,
 * nullability, default value, user-defined type name and auto-increment flag.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public sealed class ColumnDescription
    {
        /// <summary>
        /// The backing field is serialized rather than Name, so a null name stays null in the data
        /// while the getter returns an empty string.
        /// </summary>
        [DataMember(Name = "Name")]
        private string _name;
        [DataMember(Name = "UdtType")]
        private string _udtType;
        /// <summary>
        /// Columns count as nullable unless set otherwise.
        /// </summary>
        private bool _isNullable = true;

        public ColumnDescription()
        {
        }

        public ColumnDescription(string name, DbType type)
        {
            Name = name;
            Type = type;
        }

        public string Name
        {
            get { return _name ?? String.Empty; }
            set { _name = value; }
        }

        [DataMember]
        public DbType Type { get; set; }

        [DataMember]
        public int? Length { get; set; }

        [DataMember]
        public bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }

        [DataMember]
        public object DefaultValue { get; set; }

        public string UdtType
        {
            get { return _udtType ?? String.Empty; }
            set { _udtType = value; }
        }

        [DataMember]
        public bool IsAutoIncrement { get; set; }
    }
}
