/*
 * Builds the import/export folder path as an "ImportExport" subfolder of the configured file root
 * directory.
 */
using System.IO;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
  public sealed class ImportExportFileStorage : IImportExportStorage
    {

      public string GetImportExportPath()
      {
          return Path.Combine(SettingsManager.GetFileRootDirectory(), "ImportExport");
      }
      
    }

}
