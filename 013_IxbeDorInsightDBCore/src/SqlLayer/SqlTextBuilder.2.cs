/*
 * Fluent builder that renders SQL text into a private StringBuilder while indentation depth lives
 * in the shared QueryEnvironment. Each chunk goes through Append, which puts the environment's
 * indent text in front of any chunk that follows a line break; the AddIndentBeforeAppend flag
 * tracks this and is set by NewLine or by text ending in a newline. Sql, SqlIndented and
 * SqlWithAlias render code containers; nested queries get parentheses, line breaks and one more
 * indent level. SqlSentence frames a clause between start and end text, and ToString returns the
 * trimmed result.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Common;

    internal sealed class SqlTextBuilder
    {
        #region Static Section

        private static class Symbol
        {
            #region Constants

            public const string Space = " ";
            public const string OpenParenthesis = "(";
            public const string CloseParenthesis = ")";
            public const string One = "1";
            public const string Zero = "0";
            public const string As = "AS";
            /// <summary>
            /// Environment.NewLine is what AppendLine writes, so the EndsWith check in Append
            /// recognises text that ends a line.
            /// </summary>
            public static readonly string NewLine = System.Environment.NewLine;

            #endregion Constants
        }

        #endregion Static Section

        #region Constructors

        public SqlTextBuilder(QueryEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            this.Environment = environment;
            this.Builder = new StringBuilder();
        }

        #endregion Constructors

        #region Properties

        public QueryEnvironment Environment { get; }

        private StringBuilder Builder { get; }

        private bool AddIndentBeforeAppend { get; set; }

        #endregion Properties

        #region Public Members

        public DisposableValue AddIndent()
        {
            return this.Environment.AddIndent();
        }

        /// <summary>
        /// A false condition returns an empty scope, so callers can use one using statement either
        /// way.
        /// </summary>
        public DisposableValue AddIndent(bool condition)
        {
            if (condition == false)
            {
                return Disposable.Empty;
            }

            return this.AddIndent();
        }

        public string IndentText()
        {
            return this.Environment.IndentText();
        }

        #endregion Public Members

        #region Code

        /// <summary>
        /// Any ISQLQuery other than SQLFunction is treated as a nested query.
        /// </summary>
        private static bool NeedToAddIndent(ISQLCodeContainer item)
        {
            return item is ISQLQuery && !(item is SQLFunction);
        }

        private static bool NeedToAddAlias(ISQLCodeContainer item)
        {
            // Tables and the star item get no alias appended by SqlWithAlias.
            return !(item is SQLTable) && !SQLConstant.IsStar(item);
        }

        private bool NeedToAddAsBeforeAlias(ISQLCodeContainer item)
        {
            // AS is written only for Excel connections; every other database gets the alias after
            // a plain space.
            return this.Environment.ConnectionInfo.DatabaseType == EDatabaseType.Excel;
        }

        private SqlTextBuilder Append(string value)
        {
            // The indent is added just before the next chunk rather than at the line break, so a
            // final line break never carries trailing indent.
            if (this.AddIndentBeforeAppend)
            {
                var indentText = this.IndentText();

                //To allow the indent auto add when when specific statement placed on the new line
                this.Builder.Append(indentText);
            }

            this.Builder.Append(value);
            // Example: on Windows, Text("SELECT\r\n") sets the flag, and a following Text("a") at
            // depth 1 with a tab unit writes "\ta". Newlines inside a chunk get no indent.
            this.AddIndentBeforeAppend = value != null && value.EndsWith(Symbol.NewLine);

            return this;
        }

        public SqlTextBuilder Text(string value)
        {
            return this.Append(value);
        }

        public SqlTextBuilder Text(string format, object arg0)
        {
            var text = string.Format(format, arg0);

            return this.Text(text);
        }

        public SqlTextBuilder Text(string format, object arg0, object arg1)
        {
            var text = string.Format(format, arg0, arg1);

            return this.Text(text);
        }

        public SqlTextBuilder Text(string format, object arg0, object arg1, object arg2)
        {
            var text = string.Format(format, arg0, arg1, arg2);

            return this.Text(text);
        }

        public SqlTextBuilder Text(string format, params object[] args)
        {
            var text = string.Format(format, args);

            return this.Text(text);
        }

        public SqlTextBuilder Text(bool value)
        {
            // Booleans are written as 1 or 0.
            var text = value ? Symbol.One : Symbol.Zero;

            return this.Text(text);
        }

        public SqlTextBuilder Text(int value)
        {
            var text = value.ToString();

            return this.Text(text);
        }

        public SqlTextBuilder NewLine()
        {
            // Writes straight to the StringBuilder, so no indent is placed before the break
            // itself.
            this.Builder.AppendLine();
            this.AddIndentBeforeAppend = true;

            return this;
        }

        public SqlTextBuilder Space()
        {
            return this.Text(Symbol.Space);
        }

        public SqlTextBuilder OpenParenthesis()
        {
            return this.Text(Symbol.OpenParenthesis);
        }

        public SqlTextBuilder CloseParenthesis()
        {
            return this.Text(Symbol.CloseParenthesis);
        }

        public SqlTextBuilder SpaceOrNewLine(bool? space = null, bool? newLine = null)
        {
            // Both null writes nothing; SpaceOrNewLine(false, false) writes a space and then a
            // line break, as does passing true for both.
            if (space == true || newLine == false)
            {
                this.Space();
            }

            if (space == false || newLine == true)
            {
                this.NewLine();
            }

            return this;
        }

        private SqlTextBuilder Sql(ISQLCodeContainer item, out bool skipped)
        {
            if (item == null) throw new ArgumentNullException("item");

            var sql = item.GetSQL(this.Environment);

            // Empty output is reported as skipped and appends nothing at all, not even an indent.
            if (skipped = string.IsNullOrEmpty(sql))
            {
                 return this;
            }

            return this.Text(sql);
        }

        public SqlTextBuilder Sql(ISQLCodeContainer item)
        {
            bool skipped;

            return this.Sql(item, out skipped);
        }

        public SqlTextBuilder SqlIndented(ISQLCodeContainer item, bool? indent = null, bool? parenthesis = null, bool? newLines = null)
        {
            var needToAddIndent = NeedToAddIndent(item);
            // Parenthesis and line breaks default to the nested-query test; with all arguments
            // null a subquery becomes "(", a line break, its SQL one level deeper, a line break,
            // then ")".
            var needToAddParenthesis = parenthesis ?? needToAddIndent;
            var needToAddNewLines = newLines ?? needToAddIndent;

            if (needToAddParenthesis)
            {
                this.Text(Symbol.OpenParenthesis);
            }

            if (needToAddNewLines)
            {
                this.NewLine();
            }

            // The scope opens after the opening line break, so the item's first line gets the
            // deeper indent; the closing line break and ")" come after the scope ends and use the
            // outer depth.
            var indentScope = this.AddIndent(indent == true || (indent == null && needToAddIndent));

            try
            {
                this.Sql(item);
            }
            finally
            {
                // Disposing in finally keeps the environment's depth balanced even if rendering
                // the item throws.
                indentScope.Dispose();
            }

            if (needToAddNewLines)
            {
                this.NewLine();
            }

            if (needToAddParenthesis)
            {
                this.Text(Symbol.CloseParenthesis);
            }

            return this;
        }

        public SqlTextBuilder SqlWithAlias(ISQLCodeContainer item)
        {
            this.SqlIndented(item);

            if (NeedToAddAlias(item))
            {
                if (this.NeedToAddAsBeforeAlias(item))
                {
                    this.Space();
                    this.Text(Symbol.As);
                }

                var aliasName = item.GetAlias(this.Environment);

                this.Space();
                this.Text(aliasName);
            }

            return this;
        }

        public SqlTextBuilder Sql(IEnumerable<ISQLCodeContainer> items, string separator, bool withAliases = false)
        {
            if (items == null) throw new ArgumentNullException("items");

            // No separator is written until some item produces text, so leading empty items add no
            // separators.
            var first = true;

            foreach (var item in items)
            {
                if (first == false)
                {
                    this.Text(separator);
                }

                bool skipped;

                if (withAliases)
                {
                    // With aliases every item counts as written, even if its SQL was empty.
                    skipped = false;

                    this.SqlWithAlias(item);
                }
                else
                {
                    this.Sql(item, out skipped);
                }

                if (first && skipped == false)
                {
                    first = false;
                }
            }

            return this;
        }

        public SqlTextBuilder SqlSentence(string start, ISQLCodeContainer item, string end = null)
        {
            this.Text(start);

            // The extra level is seen by the item's own rendering through the shared environment
            // and by any chunk that follows a line break.
            using (this.AddIndent())
            {
                this.Sql(item);
            }

            if (string.IsNullOrEmpty(end) == false)
            {
                this.Text(end);
            }

            // Every sentence ends with a line break, so the next chunk starts on a new, indented
            // line.
            return this.NewLine();
        }

        public SqlTextBuilder SqlSentence(string start, IEnumerable<ISQLCodeContainer> item, string separator, string end = null)
        {
            if (item == null) throw new ArgumentNullException("item");

            this.Text(start);

            using (this.AddIndent())
            {
                this.Sql(item, separator);
            }

            if (string.IsNullOrEmpty(end) == false)
            {
                this.Text(end);
            }

            return this.NewLine();
        }

        public override string ToString()
        {
            // Trim removes the line break left by a closing sentence and any leading whitespace.
            return this.Builder.ToString().Trim();
        }

        #endregion Code
    }
}
