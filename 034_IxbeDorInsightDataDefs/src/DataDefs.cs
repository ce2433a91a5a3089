/*
 * Declares shared contracts for the data-definition layer: an interface that checks a document
 * against storage and returns error arguments, enums for document error kinds, name scopes and
 * storage types, and two activation callback delegates.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs
{
    public interface ICheckDocument
    {
        List<DocumentErrorArgs> CheckDocument(IDocumentStorage repository);
    }

    public enum DocumentError
    {
        Modify, Save
    }

    public enum EDBNameScopeType
    {
        TableName,
        RecordField,
        MetricField,
        TTField,
        All,
        ProcessField
    }

    public delegate void Activate(string name);
    public delegate void ActivateEntry(string name, string entryName);
    public enum EStorageType
    {
        Work = 0,
        Copy = 1,

        // Names the service (012/035) reads
        MSSQL,
        Metadata
    }
}
