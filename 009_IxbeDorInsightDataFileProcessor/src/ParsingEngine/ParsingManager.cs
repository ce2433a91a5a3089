/*
 * Parses one data file against a parsing template and exports the records the template maps
 * through RecordExporter. The constructor resolves the stored file name and picks a reader, trying
 * Excel, then XML, then plain text. Parse first checks the conditions on the template's <FILE>
 * record against the file-level fields and returns false at the first mismatch. Otherwise it
 * exports the file fields and each mapped record, then flushes the exporter. Row, record and error
 * counts are written onto the JobFileDS as parsing runs, partly through the reader's events.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public class ParsingManager : IDisposable
    {
        public ParsingTemplateDS Template;
        public RecordReader Reader { get; protected set; }
        private JobFileDS _jobFile;
        private bool _stopOnError;
        private ParsingLogger _parsingLogger;
        private DataAccessManager _dataAccessManager;

        /// <summary>
        /// In preview mode the name is resolved as a template file, otherwise as a stored parser
        /// file. Whether jobFile is null is passed to each reader.
        /// </summary>
        public ParsingManager(ParsingTemplateDS template, string fileName, JobFileDS jobFile, bool stopOnError, DataAccessManager dataAccessManager, FileAccessManager fileAccessManager, bool preview = false)
        {
            Template = template;
            _jobFile = jobFile;
            _stopOnError = stopOnError;
            _dataAccessManager = dataAccessManager;
            _parsingLogger = new ParsingLogger(dataAccessManager);
            fileName = preview ? fileAccessManager.GetTemplateFileName(fileName) : fileAccessManager.GetFileParserRealFileName(fileName);
            try
            {
                // fileName is passed by ref, so the Excel factory can change the name the XML and
                // text factories receive. A null result hands the file on to the next reader.
                Reader = ExcelRecordReader.Create(ref fileName, out string _, Template, jobFile == null, _parsingLogger);
            }
            catch (Exception)
            {
                // Only an Excel reader failure is counted on the job file here; it is still
                // rethrown.
                if (jobFile != null)
                {
                    jobFile.ErrorCount++;
                }
                throw;
            }
            if (Reader != null)
            {
                return;
            }
            Reader = XmlRecordReader.Create(fileName, Template, jobFile == null, _parsingLogger);
            if (Reader != null)
            {
                return;
            }
            // If this also returns null, Reader stays null and Parse fails when it subscribes to
            // the reader's events.
            Reader = TextRecordReader.Create(fileName, Template, jobFile == null, _parsingLogger);
        }

        /// <summary>
        /// Compares A with B, and for range filters also with C, after unboxing all three as T.
        /// Text filters work on their ToString forms.
        /// </summary>
        private bool Check<T>(EFilterType filterType, object A, object B, object C) where T : IComparable
        {
            // null or DBNull becomes default(T): 0 for double, DateTime.MinValue for DateTime.
            if (A == null || A == DBNull.Value)
            {
                A = default(T);
            }

            if (B == null || B == DBNull.Value)
            {
                B = default(T);
            }

            if (C == null || C == DBNull.Value)
            {
                C = default(T);
            }

            // Each value must be a boxed T or null. A boxed int with T set to double throws
            // InvalidCastException.
            var _A = (T)A;
            var _B = (T)B;
            var _C = (T)C;

            var AB = _A.CompareTo(_B);
            var AC = _A.CompareTo(_C);

            switch (filterType)
            {
                case EFilterType.Equal: return AB == 0;
                case EFilterType.NotEqual: return AB != 0;
                // True when C < A < B. With B = 10 and C = 1, A = 5 passes and A = 10 fails; Range
                // below accepts both.
                case EFilterType.Between: return AB < 0 && AC > 0;
                case EFilterType.Range: return AB <= 0 && AC >= 0;
                case EFilterType.Less: return AB < 0;
                case EFilterType.LessOrEqual: return AB <= 0;
                case EFilterType.Greater: return AB > 0;
                case EFilterType.GreaterOrEqual: return AB >= 0;
                case EFilterType.Starts: return _B.ToString().IndexOf(_A.ToString(), StringComparison.Ordinal) == 0;
                case EFilterType.Ends:
                    string suffix = _B.ToString();
                    // A value shorter than the suffix fails here, which keeps Substring from
                    // receiving a negative start.
                    if (_A.ToString().Length < suffix.Length) return false;
                    string ending = _A.ToString().Substring(_A.ToString().Length - suffix.Length);
                    return suffix == ending;
                case EFilterType.Includes: return _A.ToString().Contains(_B.ToString());
                // Case-insensitive through ToUpper. A leading or trailing % drops the matching
                // anchor, so "ABC%" becomes "^ABC" and matches "abcdef".
                case EFilterType.Like:
                    {
                        string upperValue = _A.ToString().ToUpper();
                        string pattern = _B.ToString().ToUpper();
                        string regexText = Regex.Escape(pattern).Replace('%'.ToString(), "");
                        // A pattern made only of % characters matches any value.
                        if (regexText.Length == 0) return true;
                        if (pattern[0] != '%') regexText = string.Format("^{0}", regexText);
                        if (pattern[pattern.Length - 1] != '%') regexText = string.Format("{0}$", regexText);
                        var regex = new Regex(regexText);
                        return regex.IsMatch(upperValue);
                    }
                        
                // Items are split on commas with no trimming, so "a, b" yields "a" and " b".
                case EFilterType.WhereIn: return _B.ToString().Split(',').Any(item => _A.CompareTo(item) == 0);
                case EFilterType.WhereNotIn: return _B.ToString().Split(',').All(item => _A.CompareTo(item) != 0);
                default: return false;
            }
        }

        /// <summary>
        /// Returns false when a file-level condition fails and true once the records are processed.
        /// Record exceptions are rethrown only when _stopOnError is set.
        /// </summary>
        public bool Parse()
        {
            Reader.ReadProgress += OnReadProgress;
            Reader.ParsingError += Reader_ParsingError;
            _jobFile.RowCount = Reader.RowCount;
            _jobFile.FileSize = Reader.FileLength;
            var exporter = new RecordExporter(_dataAccessManager.GetStagingConnection(), _jobFile, _stopOnError, _parsingLogger, _dataAccessManager);
            _parsingLogger.Info(_jobFile, "stats: {0} byte(s), ~{1} row(s)", _jobFile.FileSize, _jobFile.RowCount);
            // File-level values are read by position, so fileDS.Values[i] must belong to
            // record.Fields[i].
            RecordDS record = Template.GetRecord("<FILE>");
            ParsedRecord fileDS = Reader.GetFileFields();
            for (int i = 0; i < record.Fields.Count; i++)
            {
                FieldDS field = record.Fields[i];
                string value = fileDS.Values[i];
                // A condition is checked only when the operator is non-zero and both the condition
                // value and the file value are non-blank; a blank file value skips the check.
                if (field.ConditionOperator != 0 && !string.IsNullOrWhiteSpace(field.ConditionValue) && !string.IsNullOrWhiteSpace(value))
                {
                    // Only the actual value is parsed with the file record and job file as
                    // context; both condition values are parsed without them.
                    var parsedA = exporter.Parse(record, field, value, fileDS, _jobFile);
                    var parsedB = exporter.Parse(record, field, field.ConditionValue, null, null);
                    var parsedC = exporter.Parse(record, field, field.ConditionValue2, null, null);

                    // The field's data type picks the comparison: numbers as double, dates as
                    // DateTime, anything else as string.
                    if (field.DataType == DataType.Number)
                    {
                        if (Check<double>(field.ConditionOperator, parsedA, parsedB, parsedC))
                            continue;
                    }
                    else if (field.DataType == DataType.Date)
                    {
                        if (Check<DateTime>(field.ConditionOperator, parsedA, parsedB, parsedC))
                            continue;
                    }
                    else
                    {
                        if (Check<string>(field.ConditionOperator, parsedA, parsedB, parsedC))
                            continue;
                    }

                    // The first failed condition ends parsing; no data from this file has been
                    // exported yet.
                    _parsingLogger.Info(_jobFile, "failed to match condition ({0}, \"{1}\", \"{2}\") defined on \"{3}\" (\"{4}\")", field.ConditionOperator, field.ConditionValue, field.ConditionValue2, field.Name, value);
                    return false;
                }
            }
            if (record.IsMapped)
            {
                try
                {
                    exporter.Export(Template, record, fileDS);
                }
                catch (Exception e)
                {
                    // A failure here is always rethrown, whatever _stopOnError says.
                    _jobFile.ErrorCount++;
                    _parsingLogger.Error(e.Message, e);
                    throw;
                }
            }
            foreach (ParsedRecord parsedRecord in Reader.GetRecords())
            {
                // Counts every record read, including records the template does not map.
                _jobFile.RecordCount++;
                record = Template.GetRecord(parsedRecord.Record);
                if (record.IsMapped)
                {
                    try
                    {
                        exporter.Export(Template, record, parsedRecord);
                    }
                    catch (Exception ex)
                    {
                        _jobFile.ErrorCount++;
                        _parsingLogger.Error(ex, record, null, parsedRecord, null);
                        if (_stopOnError)
                        {
                            throw;
                        }
                    }
                    // Also incremented after a failed export when parsing continues, so it counts
                    // mapped records attempted.
                    _jobFile.ParsedRecordCount++;
                }
            }
            try
            {
                // Flush errors are logged only: they are not added to ErrorCount and not rethrown.
                exporter.Flush();
            }
            catch (Exception e)
            {
                _parsingLogger.Error(e, "DB error when flushing data");
            }
            // The handlers are removed only on this normal path, not after an early return or
            // exception.
            Reader.ReadProgress -= OnReadProgress;
            Reader.ParsingError -= Reader_ParsingError;
            return true;
        }

        private void Reader_ParsingError(object sender, ParsingErrorEventArgs e)
        {
            _jobFile.ErrorCount++;
        }

        private void OnReadProgress(object sender, EventArgs args)
        {
            // Logs the reader's progress percentage together with the job file's current counts.
            _parsingLogger.Info(_jobFile, "{0}% parsed, {1} row(s), {2} record(s), {3} error(s)", Reader.ReadPercent, _jobFile.RecordCount, _jobFile.ParsedRecordCount, _jobFile.ErrorCount);
        }

        /// <summary>
        /// Reader is set to null afterwards, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Reader != null)
            {
                Reader.Dispose();
            }
            Reader = null;
        }
    }
}
