using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A value written to (or matched in) a column: column name, database type and value. A
    /// truncated value is a string to be cut to the database's maximum string length.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ColumnValue
    {
        public ColumnValue()
        {
        }

        public ColumnValue(DbType type, object value, string name, bool isTruncated = false)
        {
            Type = type;
            Value = value;
            Name = name;
            IsTruncated = isTruncated;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DbType Type { get; set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public bool IsTruncated { get; set; }
    }
}
