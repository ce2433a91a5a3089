/*
 * Accumulates SQL text for one query environment and indents every line with the environment's
 * indent text. Each append records whether the text ended a line, and the next append writes
 * IndentText() first. The indent therefore reflects the level in force when that next text
 * arrives, not when the line break was written. Items render through GetSql. Empty output counts
 * as skipped, and the list overload rolls back the separator written before a skipped item.
 * ToString returns the trimmed text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    [SuppressMessage("", "CA1305:Specify IFormatProvider")]
    internal sealed class SqlTextBuilder
    {
        public SqlTextBuilder(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            Environment = environment;
            Builder = new StringBuilder();
        }

        public SqlQueryEnvironment Environment
        {
            get;
        }

        private StringBuilder Builder { get; }

        private IFormatProvider FormatProvider => CultureInfo.InvariantCulture;

        private bool AddIndentBeforeAppend { get; set; }

        /// <summary>
        /// The indent level lives in the environment, not in this builder. The value returned here
        /// is scoped with using blocks below.
        /// </summary>
        public Common.DisposableValue AddIndent() => Environment.AddIndent();

        /// <summary>
        /// A false condition returns Common.Disposable.Empty, so callers keep the same using block
        /// whether or not they indent.
        /// </summary>
        public Common.DisposableValue AddIndent(bool condition)
        {
            return condition ? AddIndent() : Common.Disposable.Empty;
        }

        public string IndentText() => Environment.IndentText();

        /// <summary>
        /// Any query except a function counts as a sub-query. Sub-queries get parentheses, line
        /// breaks and indent by default.
        /// </summary>
        private static bool NeedToAddIndent(ISqlCode item) => item is ISqlQuery && !(item is SqlFunction);

        /// <summary>
        /// Tables and the star constant are written without an alias.
        /// </summary>
        private static bool NeedToAddAlias(ISqlCode item)
        {
            return !(item is SqlTable) && !SqlConstant.IsStar(item);
        }

        /// <summary>
        /// Only Excel connections get AS between an item and its alias.
        /// </summary>
        private bool NeedToAddAsBeforeAlias(ISqlCode item)
        {
            return Environment.ConnectionInfo.DatabaseType == EDatabaseType.Excel;
        }

        /// <summary>
        /// The flag is recomputed after each append. Text ending in Environment.NewLine arms the
        /// indent for the next append; null text leaves it false.
        /// </summary>
        private SqlTextBuilder Append(string value)
        {
            if (AddIndentBeforeAppend)
            {
                string indentText = IndentText();
                Builder.Append(indentText);
            }

            Builder.Append(value);
            AddIndentBeforeAppend = value?.EndsWith(Symbol.NewLine, StringComparison.Ordinal) == true;
            return this;
        }

        public SqlTextBuilder Text(string value)
        {
            return Append(value);
        }

        public SqlTextBuilder Text(string format, object arg0)
        {
            return Text(string.Format(FormatProvider, format, arg0));
        }

        public SqlTextBuilder Text(string format, object arg0, object arg1)
        {
            return Text(string.Format(FormatProvider, format, arg0, arg1));
        }

        public SqlTextBuilder Text(string format, object arg0, object arg1, object arg2)
        {
            return Text(string.Format(FormatProvider, format, arg0, arg1, arg2));
        }

        public SqlTextBuilder Text(string format, params object[] args)
        {
            return Text(string.Format(FormatProvider, format, args));
        }

        /// <summary>
        /// Booleans render as 1 or 0.
        /// </summary>
        public SqlTextBuilder Text(bool value)
        {
            return Text(value ? Symbol.One : Symbol.Zero);
        }

        public SqlTextBuilder Text(int value)
        {
            return Text(value.ToString(FormatProvider));
        }

        /// <summary>
        /// AppendLine writes Environment.NewLine, so the next append is indented just as after text
        /// that ends in a newline.
        /// </summary>
        public SqlTextBuilder NewLine()
        {
            Builder.AppendLine();
            AddIndentBeforeAppend = true;
            return this;
        }

        public SqlTextBuilder Space() => Text(Symbol.Space);

        public SqlTextBuilder OpenParenthesis() => Text(Symbol.OpenParenthesis);

        public SqlTextBuilder CloseParenthesis() => Text(Symbol.CloseParenthesis);

        private static class Symbol
        {
            public const string Space = " ";
            public static readonly string NewLine = System.Environment.NewLine;
            public const string OpenParenthesis = "(";
            public const string CloseParenthesis = ")";
            public const string One = "1";
            public const string Zero = "0";
            public const string As = "AS";
        }

        /// <summary>
        /// space true or newLine false writes a space. space false or newLine true writes a line
        /// break. Both can happen: space true with newLine true writes a space and then a line
        /// break. With both null, nothing is written.
        /// </summary>
        public SqlTextBuilder SpaceOrNewLine(bool? space = null, bool? newLine = null)
        {
            if (space == true || newLine == false)
            {
                Space();
            }

            if (space == false || newLine == true)
            {
                NewLine();
            }

            return this;
        }

        /// <summary>
        /// skipped is set inside the if. A null or empty GetSql result writes nothing, and the
        /// caller learns it was skipped.
        /// </summary>
        private SqlTextBuilder Sql(ISqlCode item, out bool skipped)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            string sql = item.GetSql(Environment);
            if (skipped = string.IsNullOrEmpty(sql))
            {
                return this;
            }

            return Text(sql);
        }

        public SqlTextBuilder Sql(ISqlCode item)
        {
            return Sql(item, out bool skipped);
        }

        /// <summary>
        /// Parenthesis and line breaks default to whether the item is a sub-query. The indent is
        /// added when asked for or for any sub-query. A query item with no arguments therefore
        /// renders as "(", line break, indented SQL, line break, ")".
        /// </summary>
        public SqlTextBuilder SqlIndented(ISqlCode item, bool? indent = null, bool? parenthesis = null, bool? newLines = null)
        {
            bool isSubQuery = NeedToAddIndent(item);

            bool addParenthesis = parenthesis ?? isSubQuery;
            bool addNewLines = newLines ?? isSubQuery;

            if (addParenthesis)
            {
                Text(Symbol.OpenParenthesis);
            }
            if (addNewLines)
            {
                NewLine();
            }

            using (AddIndent(indent == true || isSubQuery))
            {
                Sql(item);
            }

            if (addNewLines)
            {
                NewLine();
            }

            if (addParenthesis)
            {
                Text(Symbol.CloseParenthesis);
            }

            return this;
        }

        /// <summary>
        /// The alias comes from item.GetAlias after the item text. On Excel the result is item AS
        /// alias, elsewhere item alias.
        /// </summary>
        public SqlTextBuilder SqlWithAlias(ISqlCode item)
        {
            SqlIndented(item);

            if (NeedToAddAlias(item))
            {
                if (NeedToAddAsBeforeAlias(item))
                {
                    Space();
                    Text(Symbol.As);
                }

                string alias = item.GetAlias(Environment);
                Space();
                Text(alias);
            }

            return this;
        }

        /// <summary>
        /// Trace with items A, B (empty) and C and separator ", ". A is written, then ", " and
        /// nothing for B, which is rolled back, then ", C", giving "A, C". Leading skipped items
        /// keep first true, so no separator comes before the first rendered item. With aliases,
        /// skipped stays false even when an item renders nothing.
        /// </summary>
        public SqlTextBuilder Sql(IEnumerable<ISqlCode> items, string separator, bool withAliases = false, bool withParenthesis = false)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            bool first = true;
            foreach (ISqlCode item in items)
            {
                // Snapshot taken before the separator, so the rollback removes the separator and
                // any parentheses written around a skipped item, and restores the indent flag.
                int lengthBeforeSeparator = Builder.Length;
                bool indentBeforeSeparator = AddIndentBeforeAppend;
                if (!first)
                {
                    Text(separator);
                }

                bool needParenthesis = withParenthesis && NeedToAddIndent(item);

                if (needParenthesis)
                {
                    Text(Symbol.OpenParenthesis);
                }

                bool skipped;
                if (withAliases)
                {
                    skipped = false;
                    SqlWithAlias(item);
                }
                else
                {
                    Sql(item, out skipped);
                }

                if (needParenthesis)
                {
                    Text(Symbol.CloseParenthesis);
                }

                if (!first && skipped)
                {
                    Builder.Length = lengthBeforeSeparator;
                    AddIndentBeforeAppend = indentBeforeSeparator;
                }

                if (first && !skipped)
                {
                    first = false;
                }
            }

            return this;
        }

        /// <summary>
        /// start is written before the indent rises, so only lines that break inside the item are
        /// indented. The sentence always ends with a line break.
        /// </summary>
        public SqlTextBuilder SqlSentence(string start, ISqlCode item, string end = null)
        {
            Text(start);

            using (AddIndent())
            {
                Sql(item);
            }

            if (!string.IsNullOrEmpty(end))
            {
                Text(end);
            }

            return NewLine();
        }

        /// <summary>
        /// Same shape as the single-item form, but joins the items with separator through the
        /// skipping list overload.
        /// </summary>
        public SqlTextBuilder SqlSentence(string start, IEnumerable<ISqlCode> item, string separator, string end = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Text(start);

            using (AddIndent())
            {
                Sql(item, separator: separator);
            }

            if (!string.IsNullOrEmpty(end))
            {
                Text(end);
            }

            return NewLine();
        }

        /// <summary>
        /// Trim removes the trailing line break and any leading indent.
        /// </summary>
        public override string ToString()
        {
            return Builder.ToString().Trim();
        }
    }
}
