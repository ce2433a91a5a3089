/*
 * Builds R source text through chained calls that append to one StringBuilder and track the
 * indentation depth. Scope, block and stopwatch methods return a DisposableValue whose disposal
 * appends the closing text, so nested using blocks produce nested output. AddComments puts
 * comments and region markers into the script. LogToOutput adds cat() calls that print progress,
 * block markers and timings when R runs. Values are written as R literals, and SQL is rendered
 * through the query environment.
 */
using System;
using System.Globalization;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RTextBuilder
    {
        private const string FalseValue = "FALSE";
        private const string TrueValue = "TRUE";
        private const string GetTimeFunc = "Sys.time()";
        /// <summary>
        /// A verbatim string holding a backslash and an n, so inside a quoted cat() argument R
        /// reads it as a newline escape.
        /// </summary>
        private const string NewLineChar = @"\n";

        public static class Symbol
        {
            public const string Indent = "    ";
            public const string Space = " ";
            public const string OpenCurlyBraces = "{";
            public const string CloceCurlyBraces = "}";
            public static string NewLine { get; } = Environment.NewLine;
        }

        /// <summary>
        /// The null check runs inside the chained call, before UseSchema is read from the same
        /// argument.
        /// </summary>
        public RTextBuilder(ConnectionInformation connectionInformation, bool addComments = false, bool logToOutput = false)
            : this(new SqlQueryEnvironment(connectionInformation ?? throw new ArgumentNullException(nameof(connectionInformation)), connectionInformation.UseSchema), 
                addComments, logToOutput)
        {
        }

        public RTextBuilder(SqlQueryEnvironment queryEnvironment, bool addComments = false, bool logToOutput = false)
        {
            if (queryEnvironment == null)
                throw new ArgumentNullException(nameof(queryEnvironment));

            QueryEnvironment = queryEnvironment;
            AddComments = addComments;
            LogToOutput = logToOutput;
            Builder = new StringBuilder();
        }

        private SqlQueryEnvironment QueryEnvironment { get; }

        private StringBuilder Builder { get; }

        private bool AddComments { get; }
        private bool LogToOutput { get; }

        /// <summary>
        /// Number of four-space indent units written at the start of a line; OpenScope raises it
        /// and its disposal lowers it.
        /// </summary>
        private int IndentLength { get; set; }

        /// <summary>
        /// Indentation is written lazily at the next Text call, so it uses the depth in force at
        /// that moment; for example, a closing brace written after the decrement lands one level
        /// out.
        /// </summary>
        private bool AddIndentBeforeAppend { get; set; }

        public RTextBuilder Text(string text)
        {
            if (AddIndentBeforeAppend)
            {
                Indent();
            }

            Builder.Append(text);
            // Only a text ending in Environment.NewLine sets the flag, so the next write starts
            // indented.
            AddIndentBeforeAppend = text != null && text.EndsWith(Symbol.NewLine, StringComparison.Ordinal);

            return this;
        }

        public RTextBuilder NewLine()
        {
            AddIndentBeforeAppend = true;
            Builder.AppendLine();
            return this;
        }

        public RTextBuilder Indent()
        {
            for (var i = 0; i < IndentLength; i++)
            {
                Builder.Append(Symbol.Indent);
            }

            return this;
        }

        public DisposableValue StartNewBlock(string blockName = null)
        {
            Builder.AppendLine();

            // Without a name, or with both switches off, only the blank line is written and
            // disposal does nothing.
            if (string.IsNullOrEmpty(blockName) || !AddComments && !LogToOutput)
                return new DisposableValue();

            var blockStart = GetBlockBeginString(blockName);
            if (AddComments)
            {
                Text(blockStart).NewLine().NewLine();
            }

            if (LogToOutput)
            {
                TextToOutput(blockStart).NewLineToOutput().NewLineToOutput();
            }
            return new DisposableValue(() =>
            {
                var blockEnd = GetBlockEndString(blockName);

                if (AddComments)
                {
                    NewLine().Text(blockEnd).NewLine();
                }
                if (LogToOutput)
                {
                    NewLineToOutput().TextToOutput(blockEnd).NewLineToOutput().NewLineToOutput();
                }
            });
        }

        public RTextBuilder AppendComment(string comment)
        {
            if (string.IsNullOrEmpty(comment) || !AddComments && !LogToOutput)
                return this;

            // With AddComments the line is appended straight to the builder, so it gets no
            // indentation and leaves the indent flag as it was.
            var v = $"# {comment}";
            if (AddComments)
            {
                Builder.Append(v);
            }

            if (LogToOutput && !string.IsNullOrEmpty(comment))
            {
                // The same comment is also printed at run time through cat, even when AddComments
                // is off.
                NewLine().TextToOutput(v).NewLineToOutput();
            }

            return this;
        }

        public DisposableValue OpenLexicalScope(string function = null)
        {
            if (!string.IsNullOrEmpty(function))
            {
                Text($"{function}{Symbol.Space}");
            }

            return OpenScope(Symbol.OpenCurlyBraces, Symbol.CloceCurlyBraces);
        }

        public DisposableValue OpenScope(string start = Symbol.OpenCurlyBraces, string end = Symbol.CloceCurlyBraces)
        {
            // For example, OpenLexicalScope("function(x)") writes "function(x) {", indents the
            // lines inside by one level, and disposal writes "}" at the outer level.
            Text(start).NewLine();
            IndentLength++;

            return new DisposableValue(() =>
            {
                IndentLength--;
                Text(end).NewLine();
            });
        }

        public DisposableValue StartStopwatch(string timerName)
        {
            if (timerName == null)
                throw new ArgumentNullException(nameof(timerName));
            if (!LogToOutput)
                return new DisposableValue();

            // The timer name becomes part of two R variable names, so it has to be valid in an
            // identifier. For example, "load" gives start_load and end_load, each assigned
            // Sys.time().
            var start = $"start_{timerName}";
            var end = $"end_{timerName}";

            NewLine()
                .Text(start)
                .Text(" <- ")
                .Text(GetTimeFunc)
                .NewLine();


            return new DisposableValue(() =>
            {
                NewLine();

                Text(end).Text(" <- ").Text(GetTimeFunc).NewLine();
                TextToOutput($"{timerName} is complited. Duration : ");
                // The direct flag passes "end_x - start_x" to cat unquoted, so R evaluates the
                // difference instead of printing the text.
                TextToOutput($"{end} - {start}", true).TextToOutput(" mins").NewLineToOutput();

                NewLine();
            });
        }

        public RTextBuilder TextToOutput(string text, bool direct = false)
        {
            if (LogToOutput)
            {
                // Non-direct text is wrapped in single quotes and becomes an R string literal; the
                // text itself is not escaped.
                var message = direct ? text : string.Format("'{0}'", text);

                Text($"cat({message}, sep=\"\")").NewLine();
            }

            return this;
        }

        public RTextBuilder NewLineToOutput() => TextToOutput(NewLineChar);

        public RTextBuilder Space() => Text(Symbol.Space);

        public RTextBuilder Sql(ISqlCode sqlCode, bool addEscapes = false)
        {
            if (sqlCode == null)
                throw new ArgumentNullException(nameof(sqlCode));

            var sql = sqlCode.GetSql(QueryEnvironment);

            if (addEscapes)
            {
                // Doubling single quotes lets the SQL sit inside a single-quoted string literal.
                var escapedSql = sql.Replace("'", "''");
                return Text(escapedSql);
            }
            return Text(sql);
        }

        public RTextBuilder Value(object value)
        {
            var literal = FormatValue(value);
            return Text(literal);
        }

        private static string FormatValue(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            switch (value)
            {
                case string s:
                    return FormatStringLiteral(s);

                case int i:
                    // The L suffix makes R read the number as an integer, not a double; for
                    // example, 5 becomes "5L".
                    return $"{i}L";

                case double d:
                    return d.ToString(Constants.DefaultCulture);

                case bool b:
                    return b ? TrueValue : FalseValue;

                case DateTime dt:
                    // The R format string matches the C# pattern, so R parses the same
                    // month/day/year text back. Milliseconds are not written.
                    return string.Format(CultureInfo.InvariantCulture, "as.POSIXct('{0:MM/dd/yyyy HH:mm:ss}', format = '%m/%d/%Y %H:%M:%S')", dt);

                case Guid g:
                    // Written as a quoted string in the Guid's default hyphenated form.
                    return $"\"{g}\"";
            }
#pragma warning disable IDE0022 // Use block body for methods
            throw new ArgumentOutOfRangeException(nameof(value), value.GetType(), $"Not supported type {value.GetType()}");
#pragma warning restore IDE0022 // Use block body for methods
        }

        public static string FormatStringLiteral(string value)
        {
            // Null and empty come back as they are, without surrounding quotes.
            if (string.IsNullOrEmpty(value))
                return value;

            // Backslashes and double quotes are escaped. For example, say "hi" becomes "say \"hi\"".
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public override string ToString() => Builder.TrimEnd().ToString();

        /// <summary>
        /// These begin and end markers are written as R comment lines, since R treats anything
        /// after # as a comment.
        /// </summary>
        public static string GetBlockBeginString(string blockName) => $"#region {blockName}";

        public static string GetBlockEndString(string blockName) => $"#endregion {blockName}";
    }
}
