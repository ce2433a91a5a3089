/*
 * Groups a field, its table, a mapping source and an element mapper into one mutable holder that
 * is filled by its constructor and used only inside this assembly.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    internal class FieldsForExternalRelation
    {
        public IDBField Field;
        public IDBTable Table;
        public DBMappingSourceBase Base;
        public ElementMapper Mapper;

        public FieldsForExternalRelation(IDBField field, IDBTable table, DBMappingSourceBase @base, ElementMapper mapper)
        {
            Field = field;
            Table = table;
            Base = @base;
            Mapper = mapper;
        }
    }
}
