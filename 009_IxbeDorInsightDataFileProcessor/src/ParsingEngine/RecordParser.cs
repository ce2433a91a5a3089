using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    /// <summary>
    /// Splits the text of one record (its lines joined by '\n') into field values as the record's
    /// structure says: delimited, fixed positions and lengths, or prefix/postfix markers.
    /// </summary>
    public static class RecordParser
    {
        /// <summary>
        /// Values come in field order; a delimited record in preview may give more values than it
        /// has fields (the reader adds fields for them). A record with fewer values than fields
        /// fails unless the record accepts incomplete lines.
        /// </summary>
        public static ParsedRecord Parse(RecordDS record, string text, int firstRow, bool preview)
        {
            if (text == null)
                return null;

            var lines = text.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            if (record.IgnoreLinePrefix && !string.IsNullOrEmpty(record.LinePrefix))
                lines = lines.Select(l => l.StartsWith(record.LinePrefix, StringComparison.Ordinal) ? l.Substring(record.LinePrefix.Length) : l).ToArray();
            if (!string.IsNullOrEmpty(record.FilterOutTheString))
                lines = lines.Select(l => l.Replace(record.FilterOutTheString, "")).ToArray();

            string[] values;
            switch (record.RecordStructure)
            {
                case RecordStructure.FixedLengthsFields:
                    values = record.Fields.Select(f => GetFixed(lines, f)).ToArray();
                    break;
                case RecordStructure.FieldsWithPrefixes:
                    var joined = string.Join("\n", lines);
                    values = record.Fields.Select(f => GetByPrefix(joined, f)).ToArray();
                    break;
                default:
                    values = SplitDelimited(record, string.Join("\n", lines));
                    break;
            }

            if (!preview && values.Length < record.Fields.Count && !record.AcceptIncompleteLines)
                throw new FormatException($"Record \"{record.Name}\" has {values.Length} value(s), {record.Fields.Count} expected");

            return new ParsedRecord(record.Name, values, firstRow, lines.Length, text);
        }

        /// <summary>
        /// Fixed positions are counted from the start of the field's row within the record (or from
        /// its end when counted from the right); the value is trimmed of its padding.
        /// </summary>
        private static string GetFixed(string[] lines, FieldDS field)
        {
            var rowIndex = field.RowCountingFrom == VerticalPosition.Top ? field.Row : lines.Length - 1 - field.Row;
            if (rowIndex < 0 || rowIndex >= lines.Length)
                return string.Empty;
            var line = lines[rowIndex];
            var start = field.CountingFrom == HorizontalPosition.Right ? line.Length - field.Position - Math.Max(field.Length, 0) : field.Position;
            if (start < 0 || start >= line.Length)
                return string.Empty;
            var length = field.Length <= 0 ? line.Length - start : Math.Min(field.Length, line.Length - start);
            return line.Substring(start, length).Trim();
        }

        /// <summary>
        /// The text after the field's prefix, up to its postfix, or Length characters when it has no
        /// postfix, or the end of that line when it has neither; empty when the prefix is absent.
        /// </summary>
        private static string GetByPrefix(string text, FieldDS field)
        {
            var begin = 0;
            if (!string.IsNullOrEmpty(field.Prefix))
            {
                var at = text.IndexOf(field.Prefix, StringComparison.Ordinal);
                if (at < 0)
                    return string.Empty;
                begin = at + field.Prefix.Length;
            }
            int end;
            if (!string.IsNullOrEmpty(field.Postfix))
            {
                end = text.IndexOf(field.Postfix, begin, StringComparison.Ordinal);
                if (end < 0)
                    end = text.Length;
            }
            else if (field.Length > 0)
                end = Math.Min(text.Length, begin + field.Length);
            else
            {
                end = text.IndexOf('\n', begin);
                if (end < 0)
                    end = text.Length;
            }
            return text.Substring(begin, end - begin).Trim();
        }

        /// <summary>
        /// Splits on the record's delimiters (and on line ends of a multi-line record). A value that
        /// starts with the text qualifier runs to the closing qualifier and may hold delimiters;
        /// doubled qualifiers inside become one when the record merges them. With open/close
        /// delimiters, each value is the text between an open and its close mark.
        /// </summary>
        private static string[] SplitDelimited(RecordDS record, string text)
        {
            if (record.DelimiterOpenClose && !string.IsNullOrEmpty(record.OpenDelimiter) && !string.IsNullOrEmpty(record.CloseDelimiter))
                return SplitOpenClose(text, record.OpenDelimiter, record.CloseDelimiter);

            var delimiters = record.GetDelimiters();
            if (delimiters == null)
                return new[] { text };

            var qualifier = string.IsNullOrEmpty(record.TextQualifier) ? (char?)null : record.TextQualifier[0];
            var values = new List<string>();
            var value = new StringBuilder();
            var quoted = false;
            var lastWasDelimiter = false;
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (quoted)
                {
                    if (ch == qualifier)
                    {
                        if (i + 1 < text.Length && text[i + 1] == qualifier)
                        {
                            value.Append(ch);
                            if (!record.MergeDuplicateTextQualifiers)
                                value.Append(ch);
                            i++;
                        }
                        else
                            quoted = false;
                    }
                    else
                        value.Append(ch);
                    continue;
                }

                if (ch == qualifier && value.Length == 0)
                {
                    quoted = true;
                    lastWasDelimiter = false;
                    continue;
                }

                if (ch == '\n' || Array.IndexOf(delimiters, ch) >= 0)
                {
                    if (!(record.MergeConsecutiveDelimiters && lastWasDelimiter))
                        values.Add(value.ToString());
                    value.Clear();
                    lastWasDelimiter = true;
                    continue;
                }

                value.Append(ch);
                lastWasDelimiter = false;
            }
            values.Add(value.ToString());
            return values.ToArray();
        }

        private static string[] SplitOpenClose(string text, string open, string close)
        {
            var values = new List<string>();
            var at = text.IndexOf(open, StringComparison.Ordinal);
            while (at >= 0)
            {
                var begin = at + open.Length;
                var end = text.IndexOf(close, begin, StringComparison.Ordinal);
                if (end < 0)
                {
                    values.Add(text.Substring(begin));
                    break;
                }
                values.Add(text.Substring(begin, end - begin));
                at = text.IndexOf(open, end + close.Length, StringComparison.Ordinal);
            }
            return values.ToArray();
        }
    }
}
