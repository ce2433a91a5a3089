using System.Data;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Describes structure of the column in the database.
    /// </summary>
    [DataContract]
    public sealed class ColumnDescription
    {
        /// <summary>
        /// The backing fields are serialized instead of the properties, so a missing value
        /// deserializes as null and the getters below turn it into string.Empty.
        /// </summary>
        [DataMember(Name="Name")] private string _name;
        [DataMember(Name="UdtType")] private string _udtType;

        /// <summary>
        /// Gets or sets value that indicates whether controls bound to this column allow null values.
        /// </summary>
        /// <returns>
        /// True if null values are allowed; otherwise, false. The default is true. 
        /// </returns>
        [DataMember]
        public bool IsNullable { get; set; } = true;

        /// <summary>
        /// Constructs new instance of ColumnDescription.
        /// </summary>
        public ColumnDescription()
        {
        }

        /// <summary>
        /// Constructs new instance of ColumnDescription with specified name and database type.
        /// </summary>
        /// <param name="name">The name of the column</param>
        /// <param name="type">The database value type of the column</param>
        public ColumnDescription(string name, DbType type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <returns>
        /// Column name. Default is string.Empty.
        /// </returns>
        public string Name
        {
            // Never returns null, even after null is assigned or deserialized.
            get => _name ?? string.Empty;
            set => _name = value;
        }

        /// <summary>
        /// Gets or sets database value type of the column.
        /// </summary>
        /// <returns>
        /// Column type according to System.Data.DbType enumeration.
        /// </returns>
        [DataMember]
        public DbType Type { get; set; }

        /// <summary>
        /// Gets or sets the length of the Labels.Column in the DataColumn.
        /// </summary>
        /// <returns>The length of the Labels.Column.</returns>
        [DataMember]
        public int? Length { get; set; }

        /// <summary>
        /// Gets or sets the value the column stores for new rows that do not have column data supplied.
        /// </summary>
        /// <returns>
        /// The value the column stores for new rows that do not have column data supplied. 
        /// </returns>
        [DataMember]
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the type of the column, if the column stores a SqlDbType.Udt.
        /// </summary>
        /// <returns>
        /// The type of the column, if the column stores a SqlDbType.
        /// </returns>
        public string UdtType
        {
            // Never returns null; an empty string means no UDT type is set.
            get => _udtType ?? string.Empty;
            set => _udtType = value;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the column automatically increments the value of the column for new rows added to the table.
        /// </summary>
        /// <returns>
        /// true if the value of the column increments automatically; otherwise false. Default is false.
        /// </returns>
        [DataMember]
        public bool IsAutoIncrement { get; set; }
    }
}
