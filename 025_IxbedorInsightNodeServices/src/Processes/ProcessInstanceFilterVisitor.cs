/*
 * Helpers for process filter expressions: ConvertToBool coerces a bool or nullable bool expression
 * to plain bool, and GetPatternRegex turns a step sequence into an anchored regex, caching one
 * compiled Regex per distinct sequence.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ixbedor.Insight.Node.Services.Processes
{
    /// <summary>
    /// Process filter visitor by instance.
    /// </summary>
    public static class ProcessInstanceFilterVisitor
    {
        private static readonly MethodInfo GetValueOrDefaultMethod = typeof(bool?).GetMethod(nameof(Nullable<bool>.GetValueOrDefault), new Type[0]);

        /// <summary>
        /// Keys are compared by contents through the collection comparer, so equal step sequences
        /// share one compiled regex.
        /// </summary>
        private static readonly ConcurrentDictionary<IReadOnlyCollection<int>, Regex> PatternExpressions = new ConcurrentDictionary<IReadOnlyCollection<int>, Regex>(Comparers.CollectionReadOnly<int>());

        public static Expression ConvertToBool(Expression expression)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));

            if (expression.Type == typeof(bool)) return expression;

            // A null value becomes false.
            if (expression.Type == typeof(bool?)) return Expression.Call(expression, GetValueOrDefaultMethod);

            throw new InvalidCastException($"Could not convert {expression.Type} to {typeof(bool)}");
        }

        public static Regex GetPatternRegex(IEnumerable<int> steps)
        {
            if (steps == null) throw new ArgumentNullException(nameof(steps));

            var key = steps.AsReadOnlyCollection();

            // GetOrAdd may run CreatePattern more than once under contention, but only one result
            // is stored and returned.
            return PatternExpressions.GetOrAdd(key, CreatePattern);
        }

        private static Regex CreatePattern(IReadOnlyCollection<int> steps)
        {
            if (steps == null) throw new ArgumentNullException(nameof(steps));

            // The ^ and $ anchors force a whole-string match, while Singleline lets the .*
            // any-step symbol also cross newlines.
            return new Regex(
                pattern: steps.ToPatternString(anyStepSymbol: ".*", prefix: "^", postfix: "$"),
                options: RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }
}
