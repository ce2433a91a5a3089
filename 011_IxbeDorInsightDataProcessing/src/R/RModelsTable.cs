/*
 * Describes the RModels table for the SQL layer. Each instance creates a SqlTable named "RModels"
 * and builds seven typed column expressions from the name constants and the static type
 * definitions. The static types are shared across instances, so code such as the serializer's id
 * parameter can read a column's database type without an instance. Every column type is nullable,
 * and the Name and GenerationUser strings are limited to length 750. The serializer builds its
 * select, delete and insert queries from these columns.
 */
using IxbeDor.Insight.DBCore.SqlLayer;
using MetadataType = IxbeDor.Insight.DataProcessing.MetadataType;

namespace IxbeDor.Insight.DataProcessing.R
{
    public sealed class RModelsTable
    {
        public const string IdColumnName = "Id";
        public const string NameColumnName = "Name";
        public const string DataColumnName = "Data";
        public const string FromDateColumnName = "FromDate";
        public const string ToDateColumnName = "ToDate";
        public const string GenerationTimeColumnName = "GenerationTime";
        public const string GenerationUserColumnName = "GenerationUser";

        /// <summary>
        /// The columns are created from the Table property, whose initializer runs before this
        /// constructor body. Each column therefore belongs to this instance's own table.
        /// </summary>
        public RModelsTable()
        {
            Id = Table.CreateColumn(IdColumnName, IdColumnType);
            Name = Table.CreateColumn(NameColumnName, NameColumnType);
            Data = Table.CreateColumn(DataColumnName, DataColumnType);
            FromDate = Table.CreateColumn(FromDateColumnName, FromDateColumnType);
            ToDate = Table.CreateColumn(ToDateColumnName, ToDateColumnType);
            GenerationTime = Table.CreateColumn(GenerationTimeColumnName, GenerationTimeColumnType);
            GenerationUser = Table.CreateColumn(GenerationUserColumnName, GenerationUserColumnType);
        }

        public SqlTable Table { get; } = new SqlTable("RModels");

        public ITypedExpression<SqlColumn> Id { get; }
        public ITypedExpression<SqlColumn> Name { get; }
        public ITypedExpression<SqlColumn> Data { get; }
        public ITypedExpression<SqlColumn> FromDate { get; }
        public ITypedExpression<SqlColumn> ToDate { get; }
        public ITypedExpression<SqlColumn> GenerationTime { get; }
        public ITypedExpression<SqlColumn> GenerationUser { get; }

        /// <summary>
        /// The serializer writes ObjectId.Id into this nullable Guid column and filters on it.
        /// </summary>
        public static MetadataType IdColumnType { get; } = MetadataType.NullableGuid;
        public static MetadataType NameColumnType { get; } = MetadataType.NullableString.WithLength(750);
        public static MetadataType DataColumnType { get; } = MetadataType.NullableBinary;
        public static MetadataType FromDateColumnType { get; } = MetadataType.NullableDateTime;
        public static MetadataType ToDateColumnType { get; } = MetadataType.NullableDateTime;
        public static MetadataType GenerationTimeColumnType { get; } = MetadataType.NullableDateTime;
        public static MetadataType GenerationUserColumnType { get; } = MetadataType.NullableString.WithLength(750);
    }
}
