/*
 * Reads a file through the subclass's Read(from, count) and turns its rows into ParsedRecord
 * objects according to a ParsingTemplateDS. GetRecords starts after the header rows, groups rows
 * into records using the template's rules (fixed line counts, open-ended starting-with or block
 * records, per-line tests) and passes each record's text to RecordParser. Header, Footer and
 * GetFileFields pull template fields from the first and last lines and from file metadata, and
 * GetPreview samples the start, middle and end of the file. The detection helpers estimate header
 * and footer sizes and a delimiter by comparing row lengths and character counts over at most 100
 * rows. Record typing keeps state in _currentRecord between calls, so rows must be classified in
 * file order.
 */
#pragma warning disable
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public abstract class RecordReader : IDisposable
    {
        /// <summary>
        /// Shorthand for the invariant, case-insensitive comparison used by every name and text
        /// match below.
        /// </summary>
        protected const StringComparison ICIC = StringComparison.InvariantCultureIgnoreCase;
        /// <summary>
        /// Besides capping preview rows, this value is the sample size for detection reads and the
        /// scale for ReadPercent and Diff, so changing it changes all three.
        /// </summary>
        public const int MaxPreviewDepth = 100;

        /// <summary>
        /// When set by a subclass, FindFileHeaderSize also compares delimiter counts between rows;
        /// when null, only row lengths are compared.
        /// </summary>
        protected char[] TextDelimiters;
        protected bool PreviewMode;
        /// <summary>
        /// A newline here means that no qualifier is set; the header heuristic in
        /// AutoDetectHeaderAndFooterIfNecessaryAndPossible tests the qualifier only when this is
        /// not '\n'.
        /// </summary>
        protected char TextQualifierChar = '\n';

        public readonly string Path;
        public readonly ParsingTemplateDS Template;
        public readonly List<string> ParsingErrors = new List<string>();
        private int _readCount;
        private ParsedRecord _header;
        private ParsedRecord _footer;
        private RecordDS _currentRecord;
        /// <summary>
        /// Receives an error entry for every record that RecordParser fails on in GetRecords.
        /// </summary>
        private ParsingLogger _parsingLogger;

        /// <summary>
        /// Yields rows starting at from. Callers in this class pass -1 as from to get the last rows
        /// of the file, and GetRecords passes the negated footer size, or int.MaxValue when there
        /// is no footer, as count.
        /// </summary>
        public abstract IEnumerable<Row> Read(int from, int count);

        public long FileLength { get; protected set; }
        public int RowCount { get; protected set; }

        public int ReadRowCount
        {
            get => _readCount;
            // Raises ReadProgress only when the percentage rises onto a multiple of 10. For
            // example, with RowCount 200, setting 20 gives 10% and fires, while 21 stays at 10%
            // and does not fire again.
            protected set
            {
                var oldPerc = ReadPercent;
                _readCount = value;
                var newPerc = ReadPercent;
                if (newPerc % 10 == 0 && newPerc > oldPerc && ReadProgress != null)
                    ReadProgress(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Integer percentage of rows read, for example 100 * 50 / 400 = 12. An empty file reports
        /// 100 so that it counts as fully read.
        /// </summary>
        public int ReadPercent => RowCount == 0 ? MaxPreviewDepth : MaxPreviewDepth * ReadRowCount / RowCount;

        public event EventHandler ReadProgress;
        public event EventHandler<ParsingErrorEventArgs> ParsingError;

        /// <summary>
        /// FileInfo.Length throws if the file does not exist, so the file must be present when the
        /// reader is built.
        /// </summary>
        protected RecordReader(string fileName, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger)
        {
            PreviewMode = preview;
            Path = fileName;
            Template = template;
            RowCount = 0;
            FileLength = new FileInfo(Path).Length;

            // An empty template in preview gets one record that matches any non-empty line, so the
            // preview still yields rows.
            if (PreviewMode && template != null && Template.Records.Count == 0)
            {
                var record = Template.AddRecord("Record1");
                record.HowToIdentifyRecord = RecordIdentifierBy.AnyNonEmptyLine;
            }
            _parsingLogger = parsingLogger;
        }

        /// <summary>
        /// Drops the progress subscribers; subclasses that hold file handles extend this.
        /// </summary>
        public virtual void Dispose()
        {
            ReadProgress = null;
        }

        /// <summary>
        /// The builder and table are passed by ref because they are created on the first row and
        /// must carry over between the three preview calls. The first row decides the format: a row
        /// with no Values starts the text builder, and once the builder exists every later row is
        /// added as text.
        /// </summary>
        private void PreviewRead(ref StringBuilder builder, ref List<string[]> table, int totalPreviewRowCount, int from, int count)
        {
            foreach (var row in Read(from, count))
            {
                if (row.Values == null)
                {
                    if (builder == null)
                        builder = new StringBuilder();
                }
                else if (table == null)
                    table = new List<string[]>(totalPreviewRowCount);

                if (builder != null)
                    builder.AppendLine(row.Text);
                else
                    // ReSharper disable once PossibleNullReferenceException
                    table.Add(row.Values);
            }
        }

        private void PreviewOmitRows(StringBuilder builder, List<string[]> table, int count)
        {
            // Stands for the skipped rows, for example "... 490 rows".
            var omitRecordCaption = $"... {count} rows";
            if (builder != null)
            {
                builder.AppendLine(omitRecordCaption);
            }
            else
            {
                // The caption row is padded with empty strings to the width of the first table
                // row, so every table row has the same column count.
                var omitCaptionRow = new string[table[0].Length];
                omitCaptionRow[0] = omitRecordCaption;
                for (var idx = 1; idx < omitCaptionRow.Length; idx++)
                    omitCaptionRow[idx] = string.Empty;
                table.Add(omitCaptionRow);
            }
        }

        /// <summary>
        /// Returns either text or a table, whichever the first row read selected. The other output
        /// stays null.
        /// </summary>
        public virtual void GetPreview(int previewRowCount, out string text, out string[][] table)
        {
            text = null;
            List<string[]> tableList = null;
            table = null;
            StringBuilder builder = null;

            if (previewRowCount > MaxPreviewDepth)
                previewRowCount = MaxPreviewDepth;

            // With previewRowCount 10, a file under 50 rows is shown whole. A 1000-row file shows
            // rows 0 to 9, "... 490 rows", rows 500 to 509, "... 480 rows", and then the last 10
            // rows.
            var smallFile = RowCount < previewRowCount * 5;
            // The capacity of three blocks plus two caption rows is allocated up front, because
            // the table is created during the first read.
            PreviewRead(ref builder, ref tableList, smallFile ? RowCount : previewRowCount * 3 + 2, 0, smallFile ? RowCount : previewRowCount);

            if (!smallFile)
            {
                var middleRow = RowCount / 2;
                PreviewOmitRows(builder, tableList, middleRow - previewRowCount);
                PreviewRead(ref builder, ref tableList, 0, middleRow, previewRowCount);
                PreviewOmitRows(builder, tableList, RowCount - previewRowCount - (middleRow + previewRowCount));
                PreviewRead(ref builder, ref tableList, 0, -1, previewRowCount);
            }

            if (builder != null)
            {
                // Removes the newline left by the last AppendLine.
                builder.Remove(builder.Length - Environment.NewLine.Length, Environment.NewLine.Length);
                text = builder.ToString();
            }

            if (tableList != null)
                table = tableList.ToArray();
        }

        /// <summary>
        /// Lazily yields records. rowsToRead holds the grouping state: above zero means lines still
        /// to join into a fixed multi-line record, zero means the next row starts a record, and
        /// below zero means an open-ended record (LinesPerRecord 0) is collecting lines until a
        /// different record type appears.
        /// </summary>
        public virtual IEnumerable<ParsedRecord> GetRecords()
        {
            var rowsToRead = 0;
            RecordDS rec = null;

            ReadRowCount = 0;
            StringBuilder lines = null;

            var headerRowCount = Header == null ? 0 : Header.RowCount;
            // With no footer, int.MaxValue reads to the end. Otherwise the negated footer size is
            // passed as count so that Read can leave out the footer rows.
            var footerRowCount = Footer == null ? int.MaxValue : -1 * Footer.RowCount;
            // Becomes true after the first record that is parsed successfully, for any record
            // type. Together with FirstRowIsRecordHeader, this makes the first parsed record act
            // as column names instead of being yielded.
            var firstParsedLoop = false;

            Dictionary<RecordDS, FieldDS[]> oldFields = null;

            if (PreviewMode)
            {
                // Makes preview fields unique.
                oldFields = new Dictionary<RecordDS, FieldDS[]>(Template.Records.Count);
                // Only delimited records are cleared. AddPreviewFields rebuilds their fields from
                // the data and reuses the saved FieldDS objects whose names match.
                foreach (var record in Template.Records)
                    if (record.RecordStructure == RecordStructure.DelimitedFields)
                    {
                        oldFields[record] = record.Fields.ToArray();
                        record.Fields.Clear();
                    }
            }

            // Holds the last row seen, so that a record still open at end of file can be numbered
            // after the loop.
            var lastRow = new Row();

            foreach (var row in Read(headerRowCount, footerRowCount))
            {
                lastRow = row;

                ReadRowCount++;
                // A row that closes an open-ended record is taken a second time, as the start of
                // its own record.
                RecordDS closedBy = null;
                // The loop runs once per row. It runs a second time only when the row closed an
                // open-ended record of another type; then closedBy becomes rec at the top of the
                // next pass, which ends the loop. A continue here reaches the condition, and every
                // continue path leaves closedBy null or equal to rec.
                for (var take = !IsIgnoredRow(row); take; take = closedBy != null && closedBy != rec)
                {
                    if (rowsToRead > 0)
                    {
                        lines.Append('\n');
                        lines.Append(row.Text);
                        // At zero, the fixed record is complete and falls through to parsing
                        // below.
                        rowsToRead--;
                    }
                    else
                    {
                        if (rowsToRead == 0)
                        {
                            // On a second pass, the record type that closed the block is reused
                            // instead of classifying the row again, because GetLineRecordType
                            // changes _currentRecord.
                            rec = closedBy ?? GetLineRecordType(row);

                            if (rec == null)
                                continue;

                            // LinesPerRecord 1 gives 0, parsed at once; 3 gives 2 more lines to
                            // join; 0 (open-ended) gives -1.
                            rowsToRead = rec.LinesPerRecord - 1;

                            if (rowsToRead != 0)
                            {
                                lines = new StringBuilder();
                                lines.Append(row.Text);
                                continue;
                            }
                        }
                        if (rowsToRead < 0)
                        {
                            // rowsToRead < 0 - multi line record
                            if (rec != null && (closedBy = GetLineRecordType(row)) == rec)
                            {
                                // multi lines
                                lines.Append('\n');
                                lines.Append(row.Text);
                                continue;
                            }
                            else
                            {
                                // A different record type closes the open block. The collected
                                // text is parsed below along with this row's numbering, and the
                                // row is then taken again as its own record.
                                rowsToRead = 0;
                            }
                        }
                    }

                    // If rowsToRead was just reset from below zero, lines holds the closed block
                    // and this row is not part of it. The block is parsed here, and the row is
                    // handled on the next pass.
                    if (rowsToRead <= 0 && rec != null)
                    {
                        string recordText = null;
                        ParsedRecord parsedRow = null;
                        // The first row of the record, for example rows 10 to 12 with
                        // LinesPerRecord 3 give 12 - 3 + 1 = 10. For an open-ended record
                        // (LinesPerRecord 0) this is row.Index + 1.
                        var firstRowRead = row.Index - rec.LinesPerRecord + 1;

                        if (lines == null)
                        {
                            // A single-line row that already has Values keeps recordText null,
                            // because it is built straight from those values below.
                            if (row.Values == null)
                                recordText = row.Text;
                        }
                        else
                        {
                            recordText = lines.ToString();
                            lines = null;
                        }

                        // Rows that Read already split are taken as they are, without going
                        // through RecordParser.
                        if (rec.LinesPerRecord == 1 && row.Values != null)
                        {
                            parsedRow = new ParsedRecord(rec.Name, row.Values, firstRowRead, 1, recordText);
                        }
                        else
                        {
                            try
                            {
                                parsedRow = RecordParser.Parse(rec, recordText, firstRowRead, PreviewMode);
                            }
                            catch (Exception ex)
                            {
                                // The error is stored with the full exception text, logged, and
                                // raised as an event. The record is then skipped and reading goes
                                // on.
                                var errMessage = $"Parsing error in row #{firstRowRead}";
                                ParsingErrors.Add(string.Concat(errMessage, ": ", ex));
                                _parsingLogger.Error(ex, errMessage);
                                OnParsingError(ex);
                            }
                        }

                        if (parsedRow == null)
                            continue;

                        // A record with text but no values becomes a single value holding its
                        // text. A record with neither is dropped.
                        if (parsedRow.Values == null)
                        {
                            if (parsedRow.Text == null)
                                continue;
                            parsedRow.Values = new[] { parsedRow.Text };
                        }

                        AddPreviewFields(rec, parsedRow, firstParsedLoop, oldFields);

                        // With FirstRowIsRecordHeader, the first parsed record is used only for
                        // preview field names and is never yielded. Every later record is yielded.
                        if (rec.FirstRowIsRecordHeader && !firstParsedLoop)
                        {
                            firstParsedLoop = true;
                        }
                        else
                        {
                            firstParsedLoop = true;
                            yield return parsedRow;
                        }
                    }
                }
            }

            // end file - result from last lines of the file
            if (lines != null && rec != null && rowsToRead < 0)
            {
                // multi lines
                var firstRowRead = lastRow.Index - rec.LinesPerRecord + 1;

                // This is reached only when the file ends inside an open-ended record, which means
                // no later row came to close it.
                ParsedRecord row = null;
                try
                {
                    // An open-ended or block record still open at end of file is flushed here,
                    // because no following row came along to close it.
                    row = RecordParser.Parse(rec, lines.ToString(), firstRowRead, PreviewMode);
                }
                catch (Exception ex)
                {
                    var errMessage = $"Parsing error in row #{firstRowRead}";
                    ParsingErrors.Add(string.Concat(errMessage, ": ", ex));
                    _parsingLogger.Error(ex, errMessage);
                    OnParsingError(ex);
                }

                if (row == null)
                    yield break;

                if (row.Values == null)
                {
                    if (row.Text == null)
                        yield break;
                    row.Values = new[] { row.Text };
                }

                AddPreviewFields(rec, row, firstParsedLoop, oldFields);

                yield return row;
            }
        }

        /// <summary>
        /// Adds fields only in preview and only when the parsed record has more values than the
        /// record has fields. For example, with two fields and five values, fields for indexes 2 to
        /// 4 are added.
        /// </summary>
        private void AddPreviewFields(RecordDS record, ParsedRecord parsedRecord, bool firstParsedLoop, Dictionary<RecordDS, FieldDS[]> oldFields)
        {
            if (PreviewMode && record.Fields.Count < parsedRecord.Values.Length)
            {
                for (var idx = record.Fields.Count; idx < parsedRecord.Values.Length; idx++)
                {
                    // The name comes from the header row's value when that row is being consumed,
                    // and otherwise from its 1-based position, so index 2 gives "Field3".
                    var newFieldName = record.FirstRowIsRecordHeader && !firstParsedLoop ? parsedRecord.Values[idx] : $"Field{idx + 1}";
                    // A field removed at the start of GetRecords with the same name, ignoring
                    // case, is put back instead of creating a new one, so its settings are kept.
                    var newField = oldFields[record].FirstOrDefault(of => of.Name.Equals(newFieldName, ICIC));
                    if (newField == null)
                    {
                        do
                        {
                            var found = false;
                            foreach (var f in record.Fields)
                                if (f.Name.Equals(newFieldName, ICIC))
                                {
                                    // Repeats until the name is free, for example "Amount", then
                                    // "Amount1", then "Amount11".
                                    newFieldName += "1";
                                    found = true;
                                    break;
                                }
                            if (!found)
                                break;
                        } while (true);
                        newField = new FieldDS(newFieldName);
                    }
                    record.AddField(newField);
                }
            }
        }

        /// <summary>
        /// The result is cached after the first success. A null result is not cached, so the header
        /// is read again on the next call.
        /// </summary>
        public virtual ParsedRecord Header
        {
            get
            {
                if (_header != null)
                    return _header;

                if (Template.HeaderSizeInLines <= 0 || !Template.HasHeader)
                    return null;

                // Rows are joined with '\n', each ending with one, and the header fields are taken
                // from this combined text.
                var rowsToRead = Math.Min(Template.HeaderSizeInLines, RowCount);
                var builder = new StringBuilder();
                var readCount = 0;
                foreach (var row in Read(0, rowsToRead))
                {
                    builder.Append(row.Text);
                    builder.Append('\n');
                    readCount++;
                }

                var headerText = builder.ToString();
                if (string.IsNullOrWhiteSpace(headerText))
                    return null;

                var values = new List<string>();
                foreach (var @field in Template.HeaderFields)
                {
                    values.Add(GetFieldFromText(@field, headerText));
                }

                // Header records start at row 1 and span the configured size, even when the file
                // has fewer rows.
                return (_header = new ParsedRecord("<HEADER>", values.ToArray(), 1, Template.HeaderSizeInLines, headerText));
            }
        }

        public virtual ParsedRecord Footer
        {
            get
            {
                if (_footer != null)
                    return _footer;

                if (Template.FooterSizeInLines <= 0 || !Template.HasFooter)
                    return null;

                // With OccurrenceOfString, the footer is the single row nearest the end that
                // contains StartingFromLastOccurrence, searched in the last 100 rows. Otherwise it
                // is the last FooterSizeInLines rows that are not ignored, searched in twice that
                // many rows from the end.
                var footerIndicator = Template.FooterIndication == FooterIndication.OccurrenceOfString;
                var rowsToRead = footerIndicator ? MaxPreviewDepth : Math.Min(Math.Max(Template.FooterSizeInLines * 2, 0), RowCount);

                var rows = new List<Row>(Read(-1, rowsToRead));
                if (rows.Count == 0)
                    return null;

                var footerFound = new List<string>();
                var rowCount = 0;

                // Scans from the bottom up. rowCount counts every row that is not ignored,
                // including rows passed over while looking for the marker, so the footer's start
                // row lies above all of them.
                for (var idx = rows.Count - 1; idx >= 0; idx--)
                    if (!IsIgnoredRow(rows[idx]))
                    {
                        rowCount++;
                        if (footerIndicator)
                        {
                            // ReSharper disable once ForCanBeConvertedToForeach
                            if (!Contains(rows[idx], Template.StartingFromLastOccurrence))
                                continue;

                            footerFound.Add(rows[idx].Text);
                            break;
                        }
                        footerFound.Add(rows[idx].Text);
                        if (footerFound.Count >= Template.FooterSizeInLines)
                            break;
                    }

                if (footerFound.Count == 0)
                    return null;

                var builder = new StringBuilder();

                // Rows were collected bottom-up, so they are joined in reverse to restore file
                // order.
                for (var idx = footerFound.Count - 1; idx >= 0; idx--)
                {
                    builder.Append(footerFound[idx]);
                    builder.Append('\n');
                }

                var footerText = builder.ToString();
                if (string.IsNullOrWhiteSpace(footerText))
                    return null;

                var values = new List<string>();

                foreach (var @field in Template.FooterFields)
                {
                    values.Add(GetFieldFromText(@field, footerText));
                }

                // For example, in a 100-row file whose last three rows are "A", an ignored empty
                // line, and "B", with FooterSizeInLines 2, the footer text is "A\nB\n" and it
                // starts at 100 - 2 = 98.
                return (_footer = new ParsedRecord("<FOOTER>", values.ToArray(), RowCount - rowCount, rowCount, footerText));
            }
        }

        /// <summary>
        /// Builds one record whose values come in a fixed order: predefined fields, then file-name
        /// fields, then header fields, then footer fields. The value count equals the total size of
        /// those four lists.
        /// </summary>
        public ParsedRecord GetFileFields()
        {
            var values = new List<string>();

            var fileInfo = new FileInfo(Path);
            foreach (var field in Template.PredefinedFields)
            {
                // Predefined fields are matched by name against the first five FieldNames entries,
                // which give the file name, creation time, last write time, length in bytes, and
                // the current time. The times are formatted in the current culture. Any other name
                // gives an empty string.
                if (field.Name.Equals(ParsingTemplateDS.FieldNames[0], ICIC))
                    values.Add(fileInfo.Name);
                else
                if (field.Name.Equals(ParsingTemplateDS.FieldNames[1], ICIC))
                    values.Add(fileInfo.CreationTime.ToString());
                else
                    if (field.Name.Equals(ParsingTemplateDS.FieldNames[2], ICIC))
                    values.Add(fileInfo.LastWriteTime.ToString());
                else
                    if (field.Name.Equals(ParsingTemplateDS.FieldNames[3], ICIC))
                    values.Add(fileInfo.Length.ToString());
                else
                    if (field.Name.Equals(ParsingTemplateDS.FieldNames[4], ICIC))
                    values.Add(DateTime.Now.ToString());
                else
                    values.Add("");
            }

            // File-name fields are extracted from the bare file name with the same prefix or
            // position rules used for header text.
            values.AddRange(Template.FileNameFields.Select(f => GetFieldFromText(f, fileInfo.Name)));

            for (var t = 0; t < Template.HeaderFields.Count; t++)
            {
                // A missing header, or a header with fewer values, yields empty strings, so the
                // positions of the footer values never shift.
                values.Add(Header != null && Header.Values != null && Header.Values.Length > t ? Header.Values[t] : "");
            }

            for (var t = 0; t < Template.FooterFields.Count; t++)
            {
                values.Add(Footer != null && Footer.Values != null && Footer.Values.Length > t ? Footer.Values[t] : "");
            }

            return new ParsedRecord(null, values.ToArray(), 0, 0, null);
        }

        /// <summary>
        /// Has two modes. With no prefix and no postfix, the field is found by row and column.
        /// Otherwise it is the text after the first case-sensitive occurrence of the prefix.
        /// Out-of-range positions give an empty string instead of throwing.
        /// </summary>
        private static string GetFieldFromText(FieldDS field, string text)
        {
            int beginning;
            var length = Math.Max(field.Length, 0);

            if (string.IsNullOrEmpty(field.Prefix) && string.IsNullOrEmpty(field.Postfix))
            {
                var row = field.RowCountingFrom == VerticalPosition.Top ? field.Row : GetLineFromCharIndex(text, text.Length) - field.Row;
                if (row < 0)
                    return string.Empty;
                var currentRowBeginning = GetFirstCharIndexFromLine(text, row);
                if (currentRowBeginning < 0)
                    return string.Empty;

                beginning = currentRowBeginning + field.Position;

                var nextRowBeginning = GetFirstCharIndexFromLine(text, row + 1);
                // The row ends at its '\n', or at the end of text for the last row. The length is
                // not cut to the row, only to the whole text by the final check.
                var currentRowEnding = nextRowBeginning > 0 ? nextRowBeginning - 1 : text.Length;
                if (field.CountingFrom == HorizontalPosition.Right)
                    beginning = currentRowEnding - field.Position;

                if (!string.IsNullOrEmpty(field.Postfix))
                {
                    var endOfText = text.IndexOf(field.Postfix, beginning);
                    if (endOfText >= 0)
                        length = endOfText - beginning;
                }
            }
            else
            {
                beginning = text.IndexOf(field.Prefix);
                if (beginning >= 0)
                {
                    beginning += field.Prefix.Length;
                    if (!string.IsNullOrEmpty(field.Postfix))
                    {
                        var end = text.IndexOf(field.Postfix, beginning);
                        // With no postfix set, the field uses field.Length after the prefix. A
                        // postfix that is not found extends the field to the end of the text.
                        end = end < 0 ? text.Length : end; // Did not find Postfix, use all the string
                        length = end - beginning;
                    }
                }
                else
                {
                    // When the prefix is not found, the result is an empty string: Substring(0,
                    // 0).
                    beginning = 0;
                    length = 0;
                }
            }
            return beginning < 0 || beginning + length > text.Length ? "" : text.Substring(beginning, length);
        }

        /// <summary>
        /// Returns the index of the first character of the given 0-based line. When the line is
        /// past the end, this returns -1.
        /// </summary>
        private static int GetFirstCharIndexFromLine(string text, int rowNumber)
        {
            var curRow = 0;
            var beginning = 0;
            while (beginning >= 0)
            {
                if (curRow == rowNumber)
                    break;

                beginning = text.IndexOf('\n', beginning);
                if (beginning >= 0)
                    beginning++;
                curRow++;
            }
            return beginning;
        }

        private static int GetLineFromCharIndex(string text, int charIndex)
        {
            var curLine = 0;
            // Counts the positions of '\n' before charIndex, plus the start. For "a\nb\n" at its
            // length this gives 3, so the result is 1, the index of the last line of
            // newline-terminated text.
            for (var curPos = 0; curPos < charIndex && curPos >= 0; curPos = text.IndexOf("\n", curPos + 1))
                curLine++;
            return curLine - 2;
        }

        /// <summary>
        /// Counts every occurrence of ch in line. Each search restarts after the previous hit.
        /// </summary>
        public static int Count(string line, char ch)
        {
            var curPos = line.IndexOf(ch);
            var result = 0;
            while (curPos >= 0)
            {
                result++;
                curPos = line.IndexOf(ch, curPos + 1);
            }
            return result;
        }

        /// <summary>
        /// Same as the single-character count, but every character from the set counts.
        /// </summary>
        public static int Count(string line, char[] ch)
        {
            var curPos = line.IndexOfAny(ch);
            var result = 0;
            while (curPos >= 0)
            {
                result++;
                curPos = line.IndexOfAny(ch, curPos + 1);
            }
            return result;
        }

        protected static int CountDigits(string line)
        {
            return line.Count(char.IsDigit);
        }

        /// <summary>
        /// The percentage by which a and b differ, relative to the larger one. Diff(40, 100) = 60 *
        /// 100 / 100 = 60, and two zeros give 0 instead of dividing by zero.
        /// </summary>
        protected static int Diff(int a, int b)
        {
            var max = Math.Max(a, b);
            return max == 0 ? 0 : Math.Abs(a - b) * MaxPreviewDepth / max;
        }

        /// <summary>
        /// A negative HeaderSizeInLines or FooterSizeInLines means "detect it". Detection runs only
        /// for a template with exactly one record type and writes the sizes back into the template,
        /// so later calls find them set and return early.
        /// </summary>
        protected void AutoDetectHeaderAndFooterIfNecessaryAndPossible()
        {
            if (Template.Records.Count != 1)
                return; // It's impossible to detect header the old way

            if (Template.HeaderSizeInLines >= 0 && Template.FooterSizeInLines >= 0)
                return; // nothing to do: header and footer shouldn't be detected

            var rows = new List<string>();

            if (Template.HeaderSizeInLines < 0)
            {
                rows.AddRange(Read(0, MaxPreviewDepth).Select(l => l.Text));
                Template.HeaderSizeInLines = 0;
                // Reads at most the first 100 rows. The header size is the index of the first row
                // whose shape matches the rows after it.
                Template.HeaderSizeInLines = FindFileHeaderSize(rows);

                // Checks the three rows after the header. The first of them is treated as column
                // names when it has no text qualifiers but the next two do, or when it has far
                // fewer digits.
                if (Template.Records.Count == 1 && !Template.Records[0].FirstRowIsRecordHeader && rows.Count > Template.HeaderSizeInLines + 2)
                {
                    var row3 = rows[Template.HeaderSizeInLines];
                    var row4 = rows[Template.HeaderSizeInLines + 1];
                    var row5 = rows[Template.HeaderSizeInLines + 2];
                    var doIt = true; // True until we found evidence that we should stop

                    if (TextQualifierChar != '\n')
                        if (Count(row3, TextQualifierChar) == 0 && Count(row4, TextQualifierChar) > 0 && Count(row5, TextQualifierChar) > 0)
                        {
                            // found record header by first out-of-header line:
                            // 1. top line doesn't contain text qualifiers
                            Template.Records[0].FirstRowIsRecordHeader = true;
                            doIt = false;
                        }

                    if (doIt)
                    {
                        var digits3 = CountDigits(row3);
                        var digits4 = CountDigits(row4);
                        var digits5 = CountDigits(row5);
                        // Each following row must have more than four times row3's digit count.
                        // With 2 digits in row3, rows 4 and 5 need at least 9 digits each; with 0,
                        // any digit is enough.
                        if (digits4 - digits3 > digits3 * 3 && digits5 - digits3 > digits3 * 3)
                        {
                            // found record header by first out-of-header line:
                            // 1. top line doesn't contain digits
                            // 2. other two lines contain digits
                            Template.Records[0].FirstRowIsRecordHeader = true;
                            doIt = false;
                        }
                    }
                }
            }

            if (Template.FooterSizeInLines < 0)
            {
                // The rows from the top are reused only when they already cover the whole file.
                // Otherwise the last 100 rows are read.
                if (rows.Count < RowCount)
                {
                    rows.Clear();
                    rows.AddRange(Read(-1, MaxPreviewDepth).Select(l => l.Text));
                }

                // Reversed, so that the last line of the file comes first and the header search
                // also works for footers.
                rows.Reverse();

                // Drops rows from the far end of the reversed list (the file's top) so that header
                // lines are never counted as footer.
                while (rows.Count > RowCount - Template.HeaderSizeInLines)
                    rows.RemoveAt(rows.Count - 1);

                Template.FooterSizeInLines = 0;
                Template.FooterSizeInLines = FindFileHeaderSize(rows);
            }
        }

        /// <summary>
        /// Returns how many leading rows differ from the body, or 0. Only boundaries at rowIndex 1
        /// up to 9 are tried, and at least five rows are needed for any check. For lengths 10, 80,
        /// 82, 79, …, rowIndex 1 gives Diff(80,10) = 87 &gt; 70, Diff(80,82) = 2 and Diff(80,79) =
        /// 1 &lt; 30, so 1 is returned.
        /// </summary>
        protected int FindFileHeaderSize(List<string> rows)
        {
            if (rows.Count < 4)
                return 0;

            for (var rowIndex = 1; rowIndex < Math.Min(rows.Count - 3, 10); rowIndex++)
            {
                var row2 = rows[rowIndex + 0];
                var row1 = rows[rowIndex - 1];
                // At the first boundary, only one row comes before, so it is compared twice.
                var row0 = rowIndex == 1 ? row1 : rows[rowIndex - 2];
                var row3 = rows[rowIndex + 1];
                var row4 = rows[rowIndex + 2];

                if (Diff(row2.Length, row1.Length) > 70 && Diff(row2.Length, row0.Length) > 70 &&
                    Diff(row2.Length, row3.Length) < 30 && Diff(row2.Length, row4.Length) < 30)
                    return rowIndex;

                // The second test: the candidate row and the two after it share a delimiter count
                // that neither of the two rows before it has.
                if (TextDelimiters != null)
                {
                    var delimiterCount = Count(row2, TextDelimiters);
                    if (delimiterCount == Count(row3, TextDelimiters) && delimiterCount == Count(row4, TextDelimiters) &&
                        delimiterCount != Count(row1, TextDelimiters) && delimiterCount != Count(row0, TextDelimiters))
                        return rowIndex;
                }
            }

            return 0;
        }

        /// <summary>
        /// Samples the first 100 rows and returns the character whose per-row count is most
        /// uniform, or '\0' when none qualifies.
        /// </summary>
        protected char FindMostPopularAndRegularChar(string candidates, string exceptions)
        {
            var rowList = new List<string>(MaxPreviewDepth);
            var counters = new int[128];
            var result = new int[counters.Length];

            foreach (var line in Read(0, MaxPreviewDepth))
            {
                var lineText = line.Text;
                rowList.Add(lineText);

                var used = new List<char>(lineText.Length);

                // Each character is counted at most once per row, so counters holds the number of
                // rows that contain it. Characters of code 128 and above are not counted.
                foreach (var ch in lineText)
                    if (ch < counters.Length && !used.Contains(ch))
                        used.Add(ch);

                foreach (var ch in used)
                    counters[ch]++;
            }

            if (exceptions == null)
                exceptions = "";

            if (string.IsNullOrEmpty(candidates))
            {
                var candidatesBuilder = new StringBuilder(counters.Length);
                // When no candidates are given, they are the non-letter, non-digit ASCII
                // characters other than line breaks and the exceptions that appear in at least 80%
                // of rows (80 of 100 rows, or 5 of 7).
                for (var ch = (char)1; ch < counters.Length; ch++)
                    if (ch != '\n' && ch != '\r' && exceptions.IndexOf(ch) < 0 && counters[ch] >= rowList.Count * 8 / 10 && !char.IsLetterOrDigit(ch))
                        candidatesBuilder.Append(ch);

                candidates = candidatesBuilder.ToString();
            }

            var bestDelimiter = '\n';

            foreach (var ch in candidates)
            {
                var splits = new Dictionary<int, int>();
                var zeroFound = false;
                foreach (var row in rowList)
                {
                    var count = Count(row, ch);
                    if (count == 0)
                        zeroFound = true;

                    if (!splits.TryGetValue(count, out var splitOfCount))
                        splits[count] = 1;
                    else
                        splits[count] = splitOfCount + 1;
                }

                // Often, the last row doesn't contain a delimiter - it shouldn't because underlying split if zero row.
                var score = splits.Keys.Count == 0 || (splits.Keys.Count == 1 && zeroFound) ? 0 : rowList.Count / splits.Keys.Count;
                result[ch] = score;
                // A candidate replaces the best one only with a higher score, or with an equal
                // score when the best is a space, so a space loses ties.
                if (result[ch] > result[bestDelimiter] || (result[ch] == result[bestDelimiter] && bestDelimiter == ' '))
                    bestDelimiter = ch;
            }

            // bestDelimiter begins as '\n' with a score of 0, so any candidate scoring above zero
            // replaces it.
            return result[bestDelimiter] < 2 || bestDelimiter == '\n' ? '\0' : bestDelimiter;
        }

        /// <summary>
        /// A row is ignored if any enabled template rule matches: it is empty, it starts with the
        /// given text, or it contains the given text. Both text checks ignore case.
        /// </summary>
        public bool IsIgnoredRow(Row row)
        {
            if (Template.IgnoreEmptyLines && IsEmpty(row))
                return true;

            if (Template.IgnoreLinesStartingFrom && StartsWith(row, Template.ValueForIgnoringLinesStartingFrom))
                return true;

            return Template.IgnoreLinesWhichInclude && Contains(row, Template.ValueForIgnoringLinesWhichInclude);
        }

        private bool IsEmpty(Row row)
        {
            if (row.Values == null)
                return string.IsNullOrWhiteSpace(row.Text);

            // For rows that have Values, only a zero-length array counts as empty. A row whose
            // values are all blank strings is not empty.
            if (row.Values.Any(v => !string.IsNullOrWhiteSpace(v)))
                return false;

            return row.Values.Length == 0;
        }

        private bool StartsWith(Row row, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return false;

            // A text row is tested as a whole; a split row is tested only on its first value.
            if (row.Values == null)
                return row.Text.StartsWith(prefix, ICIC);
            if (row.Values.Length == 0)
                return false;

            return row.Values[0].StartsWith(prefix, ICIC);
        }

        private bool Contains(Row row, string substring)
        {
            if (string.IsNullOrEmpty(substring))
                return false;

            if (row.Values == null)
                return row.Text.IndexOf(substring, ICIC) >= 0;

            // Any single value containing the text is enough; a match across two values is not
            // found.
            return row.Values.Any(v => v.IndexOf(substring, ICIC) >= 0);
        }

        /// <summary>
        /// GetRecordStartingFrom must run first, because it updates _currentRecord, which the
        /// any-non-empty-line test reads. The first template record, in order, that matches the
        /// line rule wins. Otherwise the active starting-with or block record, or null, is
        /// returned.
        /// </summary>
        public RecordDS GetLineRecordType(Row row)
        {
            var recordStartingFrom = GetRecordStartingFrom(row);

            foreach (var r in Template.Records)
            {
                if (IsLineRecord(row, r))
                    return r;
            }

            return recordStartingFrom;
        }

        /// <summary>
        /// Keeps the current starting-with or block record across rows. An empty row (when enabled)
        /// or a row without the block prefix closes it; the latter may still start another record.
        /// A starting-with match without UseFirstStringIsRecord sets the state but returns null, so
        /// the marker row itself is not a record.
        /// </summary>
        private RecordDS GetRecordStartingFrom(Row row)
        {
            if (_currentRecord != null && _currentRecord.HowToIdentifyRecord == RecordIdentifierBy.RecordStartingFrom && _currentRecord.UseStopRecordOnEmptyLine)
                if (IsEmpty(row))
                    return _currentRecord = null;

            if (_currentRecord != null && _currentRecord.HowToIdentifyRecord == RecordIdentifierBy.BlockOfLines)
                if (!StartsWith(row, _currentRecord.BlockOfLinesStartingFrom))
                    _currentRecord = null;

            foreach (var r in Template.Records)
            {
                if (r.HowToIdentifyRecord == RecordIdentifierBy.RecordStartingFrom && StartsWith(row, r.StartRecordText))
                {
                    _currentRecord = r;
                    if (!r.UseFirstStringIsRecord)
                        return null;
                }
                if (r.HowToIdentifyRecord == RecordIdentifierBy.BlockOfLines && StartsWith(row, r.BlockOfLinesStartingFrom))
                {
                    // Setting LinesPerRecord to 0 on the template record makes GetRecords treat a
                    // block as open-ended, so it keeps collecting rows.
                    r.LinesPerRecord = 0;
                    _currentRecord = r;
                }
            }
            // The loop checks every record, so a later match in template order overrides an
            // earlier one, unless a starting-with record has already returned null.
            return _currentRecord;
        }

        private bool IsLineRecord(Row row, RecordDS record)
        {
            if (!TestIndents(row, record))
                return false;

            switch (record.HowToIdentifyRecord)
            {
                case RecordIdentifierBy.AnyNonEmptyLine:
                    // A non-empty line matches only when no starting-with or block record is
                    // active, or when the active one is this record.
                    return (_currentRecord == null || _currentRecord == record) && !IsEmpty(row);
                case RecordIdentifierBy.LineHasOccurrencesOfString:
                    // The count must be exact; in a split row, occurrences are summed over all
                    // values.
                    return GetNumberOfOccurance(row, record.OccurrenceString) == record.NumberOfOccurences;
                case RecordIdentifierBy.LineLengthBetween:
                    // The bounds are inclusive. A split row is measured by its number of values, a
                    // text row by its characters.
                    if (row.Values != null)
                        return row.Values.Length >= record.LengthFrom && row.Values.Length <= record.LengthTo;
                    return row.Text.Length >= record.LengthFrom && row.Text.Length <= record.LengthTo;
                default:
                    // Starting-with and block records never match here; they are found only by
                    // GetRecordStartingFrom.
                    return false;
            }
        }

        private static int GetNumberOfOccurance(Row row, string occurString)
        {
            return row.Values == null ? GetNumberOfOccurance(row.Text, occurString) : row.Values.Sum(v => GetNumberOfOccurance(v, occurString));
        }

        private static int GetNumberOfOccurance(string line, string occurString)
        {
            if (string.IsNullOrEmpty(occurString))
                return 0;

            var res = 0;
            var idx = -1;
            do
            {
                // Overlapping matches count and case is ignored, so "aaa" holds "aa" twice.
                idx = line.IndexOf(occurString, idx + 1, ICIC);
                res++;
            }
            while (idx >= 0 && idx < line.Length);
            return res - 1;
        }

        /// <summary>
        /// Indents are counted only when the record has them and NumberOfIndents is not negative.
        /// </summary>
        private static bool TestIndents(Row row, RecordDS record)
        {
            if (record.NumberOfIndents < 0 || !record.RecordHasIndent)
                return true; // Do not count indents

            var indents = 0;

            if (row.Values != null)
            {
                // In split rows, indents are leading blank values, and the count must match
                // exactly.
                foreach (var v in row.Values)
                {
                    if (!string.IsNullOrWhiteSpace(v))
                        break;
                    indents++;
                }
                return indents == record.NumberOfIndents;
            }

            // In text rows, the scan stops at NumberOfIndents, so a row with more leading tabs or
            // spaces still matches. For example, "\t\t\tx" matches 2 tab indents.
            for (var pos = 0; pos < record.NumberOfIndents; pos++)
            {
                if (row.Text[pos] != (record.IndentType == IndentType.Tabs ? '\t' : ' '))
                    break;
                indents++;
            }
            return indents == record.NumberOfIndents;
        }

        protected virtual void OnParsingError(Exception ex)
        {
            ParsingError?.Invoke(this, new ParsingErrorEventArgs(ex));
        }

        /// <summary>
        /// A single line, held either as raw text or as values already split by Read. Which one is
        /// set tells later code whether the row still needs parsing.
        /// </summary>
        public struct Row
        {
            public readonly int Index;
            private string _text;
            public string[] Values;

            public Row(int index, string text)
            {
                Index = index;
                _text = text;
                Values = null;
            }

            public Row(int index, string[] values)
            {
                Index = index;
                Values = values;
                _text = null;
            }

            /// <summary>
            /// Built on first use and cached in this copy of the struct. Values are joined with
            /// tabs, tabs inside a value become spaces, and null values become empty strings.
            /// </summary>
            public string Text => _text ?? (_text = ConstructTextFromValuesArray());

            private string ConstructTextFromValuesArray()
            {
                if (Values == null || Values.Length == 0)
                    return string.Empty;

                var builder = new StringBuilder(Values.Length * 20);

                for (var idx = 0; idx < Values.Length; idx++)
                {
                    if (idx > 0)
                        builder.Append('\t');
                    var txt = Values[idx];
                    builder.Append(txt == null ? "" : txt.IndexOf('\t') < 0 ? txt : txt.Replace('\t', ' '));
                }

                return builder.ToString();
            }
        }
    }
}
