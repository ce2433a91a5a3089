using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using log4net;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    /// <summary>
    /// Reads a text file line by line (rows carry text only; RecordParser splits them into
    /// values). In preview an undefined delimiter, header and footer are guessed from the data.
    /// </summary>
    public class TextRecordReader : RecordReader
    {
        /// <summary>
        /// How much of a file a reader probes when it opens it (lines, or XML nodes).
        /// </summary>
        protected const int SampleSize = 1000;

        /// <summary>
        /// Delimiters tried, in this order of preference, when the preview guesses one.
        /// </summary>
        private const string DelimiterCandidates = "\t;,|";

        protected StreamReader Stream { get; private set; }

        /// <summary>
        /// Returns null when the file cannot be opened as text; the failure is logged at debug
        /// level.
        /// </summary>
        public static TextRecordReader Create(string fileName, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger)
        {
            try { return new TextRecordReader(fileName, template, preview, parsingLogger); }
            catch (Exception ex) { LogManager.GetLogger(typeof(TextRecordReader)).DebugFormat(
                "TextRecordReader failed to open {0}:\n{1}", fileName, ex); }
            return null;
        }

        protected TextRecordReader(string fileName, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger)
            : base(fileName, template, preview, parsingLogger)
        {
            Stream = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8, true);

            var rows = 0;
            while (Stream.ReadLine() != null)
                rows++;
            RowCount = rows;

            var record = template?.Records.Count == 1 ? template.Records[0] : null;
            if (PreviewMode && record != null && record.RecordStructure == RecordStructure.DelimitedFields && record.GetDelimiters() == null && !record.DelimiterOpenClose)
            {
                SetDelimiter(record, FindMostPopularAndRegularChar(DelimiterCandidates, null));
                // Quoted values are taken as such when the sample holds double quotes.
                if (string.IsNullOrEmpty(record.TextQualifier) && Read(0, MaxPreviewDepth).Any(r => r.Text.IndexOf('"') >= 0))
                    record.TextQualifier = "\"";
            }

            if (record != null)
            {
                TextDelimiters = record.GetDelimiters();
                if (!string.IsNullOrEmpty(record.TextQualifier))
                    TextQualifierChar = record.TextQualifier[0];
            }

            if (PreviewMode)
                AutoDetectHeaderAndFooterIfNecessaryAndPossible();
        }

        /// <summary>
        /// Puts the stream back at the start of the file.
        /// </summary>
        protected void ResetStream()
        {
            Stream.BaseStream.Seek(0, SeekOrigin.Begin);
            Stream.DiscardBufferedData();
        }

        /// <summary>
        /// Rows are numbered from 1 by their line in the file.
        /// </summary>
        public override IEnumerable<Row> Read(int from, int count)
        {
            if (count == 0 || RowCount == 0)
                yield break;

            if (count > RowCount)
                count = RowCount;

            // A negative count is relative to RowCount, as in the other readers.
            if (count < 0)
            {
                count = RowCount + count;
                if (from > 0)
                    count = count - from;
            }
            if (from < 0)
                from = Math.Max(RowCount - count, 0);

            ResetStream();
            for (var skipped = 0; skipped < from; skipped++)
                if (Stream.ReadLine() == null)
                    yield break;

            for (var index = from; index < from + count; index++)
            {
                var line = Stream.ReadLine();
                if (line == null)
                    yield break;
                yield return new Row(index + 1, line);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Stream?.Dispose();
            Stream = null;
        }

        private static void SetDelimiter(RecordDS record, char delimiter)
        {
            switch (delimiter)
            {
                case '\0':
                    return;
                case '\t':
                    record.DelimiterTab = true;
                    break;
                case ',':
                    record.DelimiterComma = true;
                    break;
                case ';':
                    record.DelimiterSemicolon = true;
                    break;
                case ' ':
                    record.DelimiterSpace = true;
                    break;
                default:
                    record.DelimiterOthers = true;
                    record.OtherDelimiters = delimiter.ToString();
                    break;
            }
        }
    }
}
