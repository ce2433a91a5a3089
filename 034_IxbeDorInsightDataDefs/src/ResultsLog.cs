using System.IO;
using log4net;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Names of the XML elements and attributes used in KPI result files, plus creation of empty
    /// result files.
    /// </summary>
    public class ResultsLog
    {
        #region Xml Dom Elements
        public const string ScopeElement = @"Scope";
        public const string KPIValueElement = @"KPIValue";
        #endregion

        #region XML Dom Elements Attributes
        public const string ValueAttribute = @"value";
        public const string SeriesAttribute = @"series";
        public const string KPINameAttribute = @"kpi";
        #endregion

        // Logger
        private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(ResultsLog));

        private const string ComponentResultPath = @"C:\XMLReaders\TestingResults\CurrentResults\KPIDisplays";
        private const string FileExtension = ".xml";

        /// <summary>
        /// Writes the whole stream buffer from its start regardless of the stream's position. With
        /// FileMode.Open or OpenOrCreate an existing longer file keeps its trailing bytes. The file
        /// is not closed if Write throws.
        /// </summary>
        private static void SaveData(string fileName, MemoryStream stream, FileMode mode)
        {
            // Saving bytes from memory stream to file
            byte[] result = stream.ToArray();
            FileStream file = File.Open(fileName, mode);
            file.Write(result, 0, result.Length);
            file.Flush();
            file.Close();
        }

        /// <summary>
        /// Create XML file for component KPI. Delete file if already exists.
        /// </summary>
        /// <param name="directory">Target directory</param>
        /// <param name="componentName">Component name</param>
        /// <returns>File name</returns>
        public static string CreateComponentResultFile(string directory, string componentName)
        {
            // Create directory if it is missing
            DirectoryInfo di = new DirectoryInfo(directory);
            // Create also creates any missing parent directories.
            if (!di.Exists)
                di.Create();

            // Construct file name
            string fileName = Path.Combine(directory, componentName + FileExtension);
            // The name is used unchanged, so path separators in componentName would place the file
            // in a subdirectory.
            FileInfo fi = new FileInfo(fileName);

            // Delete file if exists, and create new empty file.
            if (fi.Exists)
                fi.Delete();

            // File.Create would truncate an existing file anyway; the result is a zero-byte file,
            // not a well-formed XML document, so readers must treat an empty file as no results
            // yet.
            FileStream fs = File.Create(fileName);
            // Closed at once so the file isn't held open and others can open it.
            fs.Close();

            return fileName;
        }

    }


}
