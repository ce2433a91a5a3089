/*
 * Builds a preview of a data file for a parsing template: a slice of raw text and a table, the row
 * count, header and footer, and sample records for each record type. A ParsingManager opened on
 * the file supplies the reader and may replace the template. Its records are then streamed into
 * Preview until every record type has enough samples or a row cap is reached. Any failure is
 * logged and rethrown with a fixed message. CreateForSampleFile runs this against the template's
 * stored sample file, and GetSheetNames lists the sheets of a workbook through the Excel reader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DBCore.SqlLayer;

using log4net;
using lg = log4net.LogManager;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public class PreviewManager : IDisposable
    {
        #region Common

        private static readonly ILog Logger = lg.GetLogger(typeof(PreviewManager));

        private readonly DataAccessManager _dataAccessManager;
        private readonly FileAccessManager _fileAccessManager;

        /// <summary>
        /// Limit on how many sample records are kept for each record name. It is read from the
        /// settings on every access.
        /// </summary>
        private int RecordSampleCount
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.TemplateEditor.RecordSamplesCount;
            }
        }

        /// <summary>
        /// Limit on the number of preview lines. Load also uses it as the interval, in rows read,
        /// between its early-stop checks.
        /// </summary>
        private int PreviewLineCount
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.TemplateEditor.PreviewStringCount;
            }
        }

        #endregion

        #region Constructors

        public PreviewManager(ParsingTemplateDS template, DataAccessManager dataAccessManager, FileAccessManager fileAccessManager)
        {
            // Preview is created by its field initializer before this body runs, so the template
            // can be stored straight away. Load may later replace it with the parser's template.
            Preview.Template = template;

            _dataAccessManager = dataAccessManager;
            _fileAccessManager = fileAccessManager;
        }

        #endregion

        #region Public members

        /// <summary>
        /// The reference never changes, but Load fills in its contents. Callers read the results
        /// from here.
        /// </summary>
        public readonly PreviewTemplateDS Preview = new PreviewTemplateDS();

        public void Load(string fileName, string serverFile)
        {
            // The local name doubles as the path to open when no separate server path is given.
            if (string.IsNullOrEmpty(serverFile))
                serverFile = fileName;

            ParsingManager parser = null;

            try
            {
                parser = new ParsingManager(Preview.Template, serverFile, null, true, _dataAccessManager, _fileAccessManager, true);
                var reader = parser.Reader;

                // The parser's template is used from here on, including for the early-stop test
                // below.
                Preview.Template = parser.Template;

                reader.GetPreview(this.PreviewLineCount, out this.Preview.FilePreviewText, out this.Preview.FilePreviewTable);

                this.Preview.RowCount = reader.RowCount;
                this.Preview.Header = reader.Header;
                this.Preview.Footer = reader.Footer;

                var maxRow = ushort.MaxValue;

                foreach (var record in reader.GetRecords())
                {
                    // Samples are capped for each record name. Records beyond the cap are still
                    // read, because the loop has to keep counting rows.
                    if (this.Preview.Count(record.Record) < this.RecordSampleCount)
                        this.Preview.Add(record);

                    // Checks run only on whole multiples of PreviewLineCount. With 100, for
                    // example, they run after rows 100, 200 and so on.
                    if ((reader.ReadRowCount > 0) && (reader.ReadRowCount % this.PreviewLineCount) == 0)
                    {
                        // Stop reading once every record type in the template has reached its
                        // sample count.
                        if (parser.Template.Records.All(rd => this.Preview.Count(rd.Name) >= this.RecordSampleCount))
                            break;

                        // The countdown starts at 65535 and is compared before it is decremented,
                        // so the loop breaks at the 65536th checkpoint.
                        if (maxRow-- <= 0)
                            break;
                    }
                }

                // This is reached only when reading finished without an exception.
                this.Preview.IsSmartPreviewLoaded = true;
            }
            catch (Exception ex)
            {
                // ProcessException always throws, so a failed Load never returns normally.
                ProcessException(ex);
            }
            finally
            {
                // The parser is disposed on both the success and the failure path.
                parser?.Dispose();
            }
        }

        public void SetFullPreviewCurrentLine(int currentLine)
        {
        }

        public void Dispose()
        {
        }
        #endregion

        #region Private members

        /// <summary>
        /// Logs the error and rethrows it wrapped under a fixed message, keeping the original
        /// exception as the inner exception.
        /// </summary>
        private void ProcessException(Exception ex)
        {
            Dispose();

            var error = "Cannot create preview manager";

            Logger.Error(error, ex);

            throw new Exception(error, ex);
        }

        #endregion

        #region Static routines

        public static PreviewManager CreateForSampleFile(ParsingTemplateDS template, DataAccessManager dataAccessManager, FileAccessManager fileAccessManager)
        {
            var preview = new PreviewManager(template, dataAccessManager, fileAccessManager);

            // When no sample file is set, the manager is returned holding only the template.
            if (string.IsNullOrEmpty(template.SampleFileToParse))
                return preview;

            var file = fileAccessManager.GetTemplateFileName(template.SampleFileToParse);

            try
            {
                // Any load failure reaches the caller as the wrapped exception from
                // ProcessException.
                preview.Load(template.SampleFileToParse, file);
            }
            finally
            {
                preview.Dispose();
            }

            return preview;
        }

        public static IEnumerable<string> GetSheetNames(string fileName, DataAccessManager dataAccessManager)
        {
            var localName = default(string);
            var parsingLogger = new ParsingLogger(dataAccessManager);

            // An empty template is passed because only the sheet list is needed. fileName is
            // passed by ref, so the reader may rewrite it.
            var reader = ExcelRecordReader.Create(ref fileName, out localName, new ParsingTemplateDS(), true, parsingLogger, true);

            return reader.GetSheetNames();
        }

        #endregion
    }
}
