/*
 * Holds the state used while generating one SQL query. Construction picks an alias manager and
 * query template from the connection's database type. The instance then tracks the current query
 * type, a parameter counter and the indentation depth. AddIndent and ChangeQueryType return
 * disposables that undo their change, so using blocks keep nesting balanced. Indentation strings
 * are cached in a static dictionary shared by all environments and threads.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    ///     Generates sql query.
    /// </summary>
    public sealed class SqlQueryEnvironment
    {
        /// <summary>
        /// Cache key for indentation strings; two keys are equal when both the text and the repeat
        /// count match.
        /// </summary>
        [DebuggerDisplay("Count = {Count}, Text.Length = {Text.Length}")]
        private struct IndentKey : IEquatable<IndentKey>
        {
            public IndentKey(string text, int count)
            {
                // Null text becomes empty, so a null IndentValue never reaches Length or
                // GetHashCode.
                Text = text ?? string.Empty;
                Count = count;
            }

            public string Text { get; }
            public int Count { get; }

            public override string ToString()
            {
                // Repeats Text Count times; for example, ("\t", 3) gives three tabs. The capacity
                // is exact, so no buffer growth is needed.
                var sb = new StringBuilder(Count * Text.Length);
                for (var i = 0; i < Count; i++)
                {
                    sb.Append(Text);
                }

                return sb.ToString();
            }

            #region IEquatable

            public override bool Equals(object obj)
            {
                return obj is IndentKey && Equals((IndentKey) obj);
            }

            public override int GetHashCode()
            {
                return Count ^ Text.GetHashCode();
            }

            #endregion IEquatable

            #region IEquatable<IndentKey> Members

            public bool Equals(IndentKey other)
            {
                return other.Count == Count && other.Text == Text;
            }

            #endregion IEquatable<IndentKey> Members

            public static bool operator ==(IndentKey left, IndentKey right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(IndentKey left, IndentKey right)
            {
                return !(left == right);
            }
        }

        private const string DefaultIndent = "\t";
        private string _indent = DefaultIndent;

        /// <summary>
        ///     Создает окружение для генерации SQL-запросов.
        /// </summary>
        /// <param name="connectionInfo">Информация о подключении к базе данных. Не может быть NULL.</param>
        /// <param name="useSchema">Использовать <see cref="SqlSchema" />.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connectionInfo" /> is null.</exception>
        public SqlQueryEnvironment(ConnectionInformation connectionInfo, bool useSchema = false)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            // The alias manager is chosen by database type, while the query template is looked up
            // by database type name.
            AliasManager = new SqlAliasManager(connectionInfo.DatabaseType, true);
            SQLQueryTemplate = DBManager.GetQueryTemplate(connectionInfo.DatabaseTypeName);

            ConnectionInfo = connectionInfo;
            UseSchema = useSchema;
            // Created once so that each AddIndent call reuses the same delegate instead of
            // allocating a new closure.
            RemoveIndent = () => IndentCount--;
        }

        public ConnectionInformation ConnectionInfo { get; }

        internal ExternalQueryTemplate SQLQueryTemplate { get; }

        internal SqlAliasManager AliasManager { get; }

        internal bool UseSchema { get; set; }

        internal bool NoLogging { get; set; }

        internal SqlQueryType QueryType { get; set; }

        internal int ParametersCounter { get; set; }

        /// <summary>
        /// These two properties pass straight through to the alias manager, so changing them
        /// affects every alias produced afterwards in this environment.
        /// </summary>
        public bool SkipAliasIndexForFirstItem
        {
            get => AliasManager.SkipIndexForFirstItem;
            set => AliasManager.SkipIndexForFirstItem = value;
        }

        public bool SkipAliasEscaper
        {
            get => AliasManager.SkipEscaper;
            set => AliasManager.SkipEscaper = value;
        }

        public string IndentValue
        {
            // Setting null is allowed; the getter then returns empty, and any indentation renders
            // as "".
            get => _indent ?? string.Empty;
            set => _indent = value;
        }

        private int IndentCount { get; set; }
        private Action RemoveIndent { get; }

        /// <summary>
        ///     Выполняет операцию с доступом на добавление отступа.
        /// </summary>
        /// <example>
        ///     using (_environment.AddIndent())
        ///     {
        ///         // produce elements with increased indent
        ///     }
        /// </example>
        public Common.DisposableValue AddIndent()
        {
            // The depth rises now, and RemoveIndent is handed to the returned disposable to undo
            // it. Each call must be disposed once to keep the depth balanced.
            IndentCount++;
            return Common.Disposable.Create(RemoveIndent);
        }

        /// <summary>
        ///     Изменяет тип SQL выражения на время действия <see cref="Common.DisposableValue{TValue}.IsActive" />.
        /// </summary>
        /// <param name="value">Тип выражения.</param>
        /// <returns>
        ///     <see cref="Common.DisposableValue" />
        /// </returns>
        /// <example>
        ///     using (_environment.ChangeQueryType(SqlQueryType.Main))
        ///     {
        ///         // produce elements
        ///     }
        /// </example>
        public Common.DisposableValue ChangeQueryType(SqlQueryType value)
        {
            // Captures the previous type so that disposal restores it. Nested changes unwind in
            // reverse; for example, Main, then Sub, then disposing Sub brings back Main.
            var current = QueryType;
            QueryType = value;
            return new Common.DisposableValue(() => QueryType = current);
        }

        public string IndentText()
        {
            return IndentText(IndentValue, IndentCount);
        }

        public static string IndentText(string value, int count)
        {
            // A zero or negative count returns "" without touching the cache, so an unbalanced
            // removal of indentation yields no indent rather than an error.
            if (count > 0)
            {
                var key = new IndentKey(value, count);
                // GetOrAdd keeps one string per text and count pair across all threads; the
                // factory may run more than once under contention, but only one result is stored.
                return Indents.GetOrAdd(key, item => item.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Entries are only ever added here, so the cache grows with each distinct pair of indent
        /// text and depth.
        /// </summary>
        private static ConcurrentDictionary<IndentKey, string> Indents { get; } = new ConcurrentDictionary<IndentKey, string>();
    }
}
