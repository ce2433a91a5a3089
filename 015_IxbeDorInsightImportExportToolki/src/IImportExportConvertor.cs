/*
 * Defines the checks a serializer calls to accept or skip a table, choose overwrite on creation,
 * and filter rows on import and export.
 */
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    public interface IImportExportConvertor
    {
        bool ImportTable(EntityTable table);

        bool OverwriteTable(EntityTable table);

        bool ImportRow(EntityTable table, object[] values);
        
        bool ExportRow(EntityTable table, ReaderWrapper reader);
    }
}
