/*
 * Evaluates SQL LIKE patterns against strings by turning each pattern into an anchored .NET
 * regular expression that follows MS SQL Server, MySQL or Oracle wildcard and escaping rules.
 * IsLike caches each answer per test, pattern and database type in LikeResults. On a miss,
 * CalculateIsLike maps the type to a supported dialect and gets or builds the compiled Regex in
 * Expressions, which is keyed by pattern and dialect. Building escapes the pattern through an
 * ordered, dialect-specific list of expressions, rewrites the % and _ wildcards, then wraps the
 * result in RegexFormat. Both caches are static and shared across threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
    public static class LikeOperator
    {
        #region Methods

        /// <summary>
        /// A null test is allowed and yields false, while a null pattern throws before any cache
        /// lookup. For example, IsLike("A.bcd", "a.b%", MS_SQL_Server) builds \Aa\.b.*\z with
        /// IgnoreCase and returns true.
        /// </summary>
        public static bool IsLike(string test, string pattern, EDatabaseType databaseType)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            LikeResultKey resultKey = new LikeResultKey(test, pattern, databaseType);
            // Under contention ConcurrentDictionary.GetOrAdd may run CalculateIsLike more than
            // once for a key; that only costs time, because the result depends on the key alone.
            return LikeResults.GetOrAdd(resultKey, CalculateIsLike);
        }

        private static bool CalculateIsLike(LikeResultKey resultKey)
        {
            if (resultKey == null)
            {
                throw new ArgumentNullException(nameof(resultKey));
            }

            EDatabaseType databaseType;
            // Types other than the three supported ones fall back to MS SQL Server rules, so the
            // throw in BuildExpression is not reached through IsLike.
            switch (resultKey.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                case EDatabaseType.MySql5:
                case EDatabaseType.Oracle:
                    databaseType = resultKey.DatabaseType;
                    break;

                default:
                    databaseType = EDatabaseType.MS_SQL_Server;
                    break;
            }

            // The regex cache is keyed by the normalised type, so unsupported types share the MS
            // SQL Server entries.
            ExpressionKey expressionKey = new ExpressionKey(resultKey.Pattern, databaseType);
            Regex expression = Expressions.GetOrAdd(expressionKey, BuildExpression);
            return resultKey.Test != null && expression.IsMatch(resultKey.Test);
        }

        private static Regex BuildExpression(ExpressionKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            switch (key.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                    return BuildMSSQLExpression(key.Pattern);

                case EDatabaseType.MySql5:
                    return BuildMySqlExpression(key.Pattern);

                case EDatabaseType.Oracle:
                    return BuildOracleExpression(key.Pattern);

                default:
                    string message = $"Like filter is not supported for database of type {key.DatabaseType}";
                    throw new ArgumentOutOfRangeException("key.DatabaseType", message);
            }
        }

        private static Regex BuildMSSQLExpression(string pattern)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            // MS SQL escaping leaves [ and ] alone, so bracket sets become regex character
            // classes; a ^ directly after [ stays unescaped, so [^a] remains a negated class.
            string regex = ToRegex(pattern, EscapesMSSQL);
            // A % or _ that is followed by ] with no [ in between counts as inside a bracket set
            // and stays a literal class member. For example, "[_%]x" is left unchanged, while "a%"
            // becomes "a.*".
            regex = PatternReplaceMSSQL.Replace(regex, ch => ch.Value == "%" ? ".*" : ".");
            // Singleline lets . and .* match newlines, and IgnoreCase makes the match
            // case-insensitive.
            return new Regex(string.Format(RegexFormat, regex), RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        private static Regex BuildMySqlExpression(string pattern)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            // MySQL escaping does not touch backslashes, so a backslash can still mark a literal
            // wildcard. It does escape [, ] and ^, so brackets match literally.
            string regex = ToRegex(pattern, EscapesMySQL);
            regex = PatternReplaceMySql.Replace(regex, ch => ch.Value == "%" ? ".*" : ".");
            // Only an unescaped % or _ has become a wildcard; the escaped ones are now reduced to
            // plain literals. For example, 50\% gives the regex 50%, which matches only the text
            // "50%".
            regex = regex.Replace("\\%", "%")
                         .Replace("\\_", "_");
            return new Regex(string.Format(RegexFormat, regex), RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        private static Regex BuildOracleExpression(string pattern)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            string regex = ToRegex(pattern, EscapesOracle);
            // Every _ and % becomes a wildcard here, with no escape form. The expression is built
            // without IgnoreCase, so Oracle matching is case-sensitive.
            regex = regex.Replace('_', '.')
                         .Replace("%", ".*");
            return new Regex(string.Format(RegexFormat, regex), RegexOptions.Compiled | RegexOptions.Singleline);
        }

        private static string ToRegex(string pattern, IEnumerable<Regex> escapes)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            if (escapes == null)
            {
                throw new ArgumentNullException(nameof(escapes));
            }

            // Escapes run in list order, and each one prefixes every match with a backslash.
            // EscapeBackSlash, where listed, runs first, so backslashes added by later steps are
            // not doubled. Under MS SQL rules, a.b^ becomes a\.b\^.
            string result = escapes.Aggregate(
                pattern,
                (seed, escape) => escape.Replace(seed, ch => @"\" + ch));

            return result;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Expressions holds one compiled Regex per pattern and dialect, reused across test
        /// strings, and LikeResults holds one answer per full key.
        /// </summary>
        private static readonly ConcurrentDictionary<ExpressionKey, Regex> Expressions = new ConcurrentDictionary<ExpressionKey, Regex>();
        private static readonly ConcurrentDictionary<LikeResultKey, bool> LikeResults = new ConcurrentDictionary<LikeResultKey, bool>();

        /// <summary>
        /// These metacharacters are escaped for all three dialects, while ^, [ and ] are handled
        /// per dialect by the expressions below.
        /// </summary>
        private static readonly Regex EscapeCharactersCommon = new Regex(@"\.|\$|\{|\(|\||\)|\*|\+|\?", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex EscapeBackSlash = new Regex(@"\\", RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Matches ^ unless it follows [, which keeps MS SQL negated bracket sets intact.
        /// </summary>
        private static readonly Regex EscapeDegreeMSSQL = new Regex(@"((?<!\[)\^)", RegexOptions.Compiled);
        private static readonly Regex EscapeDegreeAndSquareBrackets = new Regex(@"\^|\[|\]", RegexOptions.Singleline | RegexOptions.Compiled);

        private static readonly Regex PatternReplaceMySql = new Regex(@"((?<!\\)[%|_])", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex PatternReplaceMSSQL = new Regex(@"(?![[][^]]*?)([%_])(?![^[]*?[]])", RegexOptions.Singleline | RegexOptions.Compiled);

        private static readonly ReadOnlyCollection<Regex> EscapesMSSQL = new List<Regex>
        {
            EscapeBackSlash,
            EscapeCharactersCommon,
            EscapeDegreeMSSQL
        }.AsReadOnly();

        private static readonly ReadOnlyCollection<Regex> EscapesMySQL = new List<Regex>
        {
            EscapeCharactersCommon,
            EscapeDegreeAndSquareBrackets
        }.AsReadOnly();

        private static readonly ReadOnlyCollection<Regex> EscapesOracle = new List<Regex>
        {
            EscapeBackSlash,
            EscapeCharactersCommon,
            EscapeDegreeAndSquareBrackets
        }.AsReadOnly();

        /// <summary>
        /// \A and \z anchor the expression to the whole input, so, as with LIKE, the pattern must
        /// match the entire string rather than a substring.
        /// </summary>
        private const string RegexFormat = @"\A{0}\z";

        #endregion

        #region Support class

        /// <summary>
        /// Cache key for compiled expressions; equality compares the database type and the pattern
        /// by ordinal string equality.
        /// </summary>
        private sealed class ExpressionKey : IEquatable<ExpressionKey>
        {
            #region Construction


            public ExpressionKey(string pattern, EDatabaseType databaseType)
            {
                if (pattern == null)
                {
                    throw new ArgumentNullException(nameof(pattern));
                }

                Pattern = pattern;
                DatabaseType = databaseType;
            }

            #endregion

            #region Properties

            public string Pattern { get; }

            public EDatabaseType DatabaseType { get; }

            #endregion

            #region Methods

            public bool Equals(ExpressionKey other)
            {
                // The static object.Equals(other, null) is true only when other is null, so a null
                // argument gives false.
                return !Equals(other, null) && DatabaseType == other.DatabaseType && Pattern == other.Pattern;
            }

            #endregion

            #region overrides

            public override bool Equals(object obj)
            {
                return Equals(obj as ExpressionKey);
            }

            public override int GetHashCode()
            {
                return DatabaseType.GetHashCode() ^ Comparers.RotateRight(Pattern.GetHashCode(), 1);
            }

            #endregion
        }

        /// <summary>
        /// Cache key for results; Test may be null, and two keys whose Test values are both null
        /// compare equal.
        /// </summary>
        private sealed class LikeResultKey : IEquatable<LikeResultKey>
        {
            #region Construction

            public LikeResultKey(string test, string pattern, EDatabaseType databaseType)
            {
                if (pattern == null)
                {
                    throw new ArgumentNullException(nameof(pattern));
                }

                Test = test;
                Pattern = pattern;
                DatabaseType = databaseType;
            }

            #endregion

            #region Properties

            public string Test { get; }

            public string Pattern { get; }

            public EDatabaseType DatabaseType { get; }

            #endregion

            #region IEquatable<LikeResultKey> impementation

            public bool Equals(LikeResultKey other)
            {
                bool isEqual = !Equals(other, null) &&
                               DatabaseType == other.DatabaseType &&
                               Test == other.Test &&
                               Pattern == other.Pattern;

                return isEqual;
            }

            #endregion

            #region overrides

            public override bool Equals(object obj)
            {
                return Equals(obj as LikeResultKey);
            }

            public override int GetHashCode()
            {
                // A null Test hashes like an empty string, so it shares a hash with "", while
                // Equals still tells the two apart.
                return DatabaseType.GetHashCode() ^ Comparers.RotateRight(Pattern.GetHashCode(), 1) ^ Comparers.RotateRight((Test ?? string.Empty).GetHashCode(), 2);
            }

            #endregion
        }

        #endregion
    }
}
