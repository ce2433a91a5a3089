/*
 * Holds the per-query state shared while SQL text is rendered: the connection, the query template
 * chosen from the connection's database type name, an alias manager, a few flags and the current
 * indentation depth. AddIndent raises the depth and returns a disposable built from RemoveIndent,
 * so callers scope nested output with using, as SqlTextBuilder does. IndentText turns the depth
 * into the indent unit repeated that many times. Results are cached in a static concurrent
 * dictionary that every instance shares.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Linq;
    using Common;

    public sealed class QueryEnvironment
    {
        #region Static Section

        /// <summary>
        /// One tab per level unless IndentValue is set to something else.
        /// </summary>
        private const string DefaultIndent = "\t";

        /// <summary>
        /// Entries are only ever added, one per distinct pair of indent unit and depth, and are
        /// reused by every environment.
        /// </summary>
        private static readonly ConcurrentDictionary<IndentKey, string> Indents = new ConcurrentDictionary<IndentKey, string>();

        #region Nested Types
        
        /// <summary>
        /// A value key of indent unit text and depth, compared by value so equal pairs hit the same
        /// cache entry.
        /// </summary>
        private struct IndentKey : IEquatable<IndentKey>
        {
            #region Constructors

            public IndentKey(string text, int count)
            {
                // Null becomes empty here because GetHashCode calls Text.GetHashCode and would
                // throw on null.
                this.Text = text ?? string.Empty;
                this.Count = count;
            }

            #endregion Constructors

            #region Public Members

            public string Text { get; }

            public int Count { get; }
            
            #region Overridable Members

            public override bool Equals(object obj)
            {
                return (obj is IndentKey) && Equals((IndentKey)obj);
            }

            public override int GetHashCode()
            {
                // For one unit text, different depths XOR to different hashes; XOR cannot
                // overflow, so unchecked changes nothing.
                return unchecked(this.Count ^ this.Text.GetHashCode());
            }

            #endregion Overridable Members

            public bool Equals(IndentKey other)
            {
                // String == compares the text ordinally, so units differing only in case are
                // different keys.
                return other.Count == this.Count && other.Text == this.Text;
            }

            #endregion Public Members

            #region Operators

            /// <summary>
            /// Determines whether the specified <see cref="IndentKey"/> objects are equal.
            /// </summary>
            /// <param name="left">The first <see cref="IndentKey"/> to compare.</param>
            /// <param name="right">The second <see cref="IndentKey"/> to compare.</param>
            /// <returns><c>true</c> if the specified <see cref="IndentKey"/> objects are equal; otherwise <c>false</c>.</returns>
            public static bool operator ==(IndentKey left, IndentKey right)
            {
                return left.Equals(right);
            }

            /// <summary>
            /// Determines whether the specified <see cref="IndentKey"/> objects are NOT equal.
            /// </summary>
            /// <param name="left">The first <see cref="IndentKey"/> to compare.</param>
            /// <param name="right">The second <see cref="IndentKey"/> to compare.</param>
            /// <returns><c>true</c> if the specified <see cref="IndentKey"/> objects are NOT equal; otherwise <c>false</c>.</returns>
            public static bool operator !=(IndentKey left, IndentKey right)
            {
                return (left == right) == false;
            }
            
            #endregion Operators
        }

        #endregion Nested Types

        #endregion Static Section

        #region Instance Section

        #region Private Fields

        /// <summary>
        /// Each environment has its own alias manager, so aliases handed out for items are
        /// consistent only within this environment.
        /// </summary>
        internal readonly AliasManager AliasManager = new AliasManager();
        internal readonly ExternalQueryTemplate SQLQueryTemplate;

        private string _indent = DefaultIndent;

        #endregion Private Fields

        #region Field Properties

        public readonly ConnectionInformation ConnectionInfo;

        #endregion Field Properties

        #region Private Properties

        private int _parametersCount;
        private EQueryType _queryType;
        private bool _noLogging;
        private bool _useSchema;

        #endregion Private Properties

        #region Constructors

        public QueryEnvironment(ConnectionInformation connectionInfo, bool useSchema = false)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }
            // The template is looked up once, from the database type name, and is used later for
            // formatting alias names.
            this.SQLQueryTemplate = DBManager.GetQueryTemplate(connectionInfo.DatabaseTypeName);
            this.ConnectionInfo = connectionInfo;
            this.UseSchema = useSchema;

            // One delegate is created per environment and reused by every scope AddIndent returns.
            this.RemoveIndent = () =>
            {
                this.IndentCount = this.IndentCount - 1;
            };
        }

        #endregion Constructors

        #region Internal Properties

        internal bool UseSchema
        {
            get { return this._useSchema; }
            set { this._useSchema = value; }
        }

        /// <summary>
        /// Set to true if logging is off
        /// </summary>
        internal bool NoLogging
        {
            get { return this._noLogging; }
            set { this._noLogging = value; }
        }

        internal EQueryType QueryType
        {
            get { return this._queryType; }
            set { this._queryType = value; }
        }

        internal int ParametersCount
        {
            get { return this._parametersCount; }
            set { this._parametersCount = value; }
        }

        #endregion Internal Properties

        #region Public Properties

        public string IndentValue
        {
            // A null unit reads back as empty, so IndentText then yields an empty string at any
            // depth.
            [DebuggerStepThrough]
            get { return this._indent ?? string.Empty; }
            set { this._indent = value; }
        }

        private int IndentCount { get; set; }

        private Action RemoveIndent { get; }

        #endregion Public Properties

        #region Public Members

        /// <summary>
        /// Example: with the default tab, two nested AddIndent scopes make IndentText return two
        /// tabs; leaving both scopes brings it back to empty.
        /// </summary>
        public DisposableValue AddIndent()
        {
            this.IndentCount = this.IndentCount + 1;

            return Disposable.Create(this.RemoveIndent);
        }

        public string IndentText()
        {
            // Any depth of zero or less gives no indent and skips the cache.
            if (this.IndentCount > 0)
            {
                var key = new IndentKey(this.IndentValue, this.IndentCount);
                // The factory repeats the current unit by the current depth; for the unit "  " at
                // depth 3 it builds six spaces once, then returns the cached string.
                return Indents.GetOrAdd(key, item => string.Concat(Enumerable.Repeat(this.IndentValue, this.IndentCount)));
            }

            return string.Empty;
        }

        #endregion Public Members
        
        #endregion Instance Section
    }
}
