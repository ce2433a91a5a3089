/*
 * Declares import/export building blocks. A storage reports the import/export path, and a merge
 * policy picks, per imported document, override, preserve or merge against an existing one. A
 * disposable import source gives raw data, files by search pattern and folder checks.
 */
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ImportExport;
using System;


namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    public enum EImportMergeType
    {
        Override,
        Preserve,
        Merge,
    }

    public interface IImportExportStorage
    {
        string GetImportExportPath();
    }

    public interface IImportMerge
    {
        EImportMergeType GetMergeType(IIdentifiable importedDoc);
        /// <summary>
        /// Combines the imported and the original document into one returned IIdentifiable.
        /// </summary>
        IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc);
    }

    /// <summary>
    /// IDisposable, so a source should be disposed after use.
    /// </summary>
    interface IImportSource : IDisposable
    {
        string SourcePath { get; }
        string LocalPath { get; }
        byte[] GetData();
        FileInfo[] GetFiles(string searchPattern);
        bool IsFolderExists(string folder);
    }
}
