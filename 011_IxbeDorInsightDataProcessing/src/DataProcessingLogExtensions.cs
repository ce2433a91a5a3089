/*
 * Provides LogBuilder helpers that render filter sets, swimlane-group sets and date intervals as
 * log text. Names are looked up through a DataProcessingLogContext when one is present, and raw
 * ids are printed otherwise. The swimlane helper returns a finished string built from nested child
 * builders. CustomFilters instead picks a per-key value formatter inside the builder's
 * MultiDictionaryWithKey. Unresolvable ids are printed as "NotFound: " followed by the context's
 * document text rather than failing.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing.Expressions;

namespace IxbeDor.Insight.DataProcessing
{
    internal static class DataProcessingLogExtensions
    {
        public static LogBuilder ValueFilters<TKey, TValue>([NotNull] this LogBuilder builder, [NotNull] string name, IEnumerable<KeyValuePair<TKey, TValue>> values, Func<FilterValue, string> item = null, Func<TKey, string> key = null) where TValue : IEnumerable<FilterValue>
        {
            return builder.MultiDictionary(
                name,
                values,
                item,
                key);
        }

        /// <summary>
        /// Keys are printed by their string part (Item2) only, so the Guid half of the tuple does
        /// not appear in the log; values use the builder's default formatting.
        /// </summary>
        public static LogBuilder ValueUserFilters([NotNull] this LogBuilder builder, [NotNull] string name, IEnumerable<KeyValuePair<Tuple<Guid, string>, HashSet<string>>> values)
        {
            return builder.MultiDictionary<Tuple<Guid, string>, HashSet<string>, string>(
                name,
                values,
                null,
                item => item.Item2);
        }

        public static string SwimlaneGroups<TContext>([NotNull] this LogBuilder<TContext> builder, ValuesSet<Guid> set) where TContext : DataProcessingLogContext
        {
            _ = builder ?? throw new ArgumentNullException(nameof(builder));

            // All and None are checked first, so their Values are never enumerated or looked up.
            if (set.IsAll)
                return "<All>";
            if (set.IsNone)
                return "<None>";

            if (builder.Context?.Project == null)
            {
                // Without a project only raw ids can be shown, e.g. a negative set of two ids
                // gives "!($id1, id2)"; the "$" appears once, before the first id.
                return string.Concat(set.IsNegative ? "!" : string.Empty, "(", "$", string.Join(", ", set.Values), ")");
            }


            var childBuilder = builder.CreateChild();
            // The result is the child prefix, then the Negative flag and Values collection written
            // through the outer builder, then the outer builder's suffix. Each found group adds
            // its own nested block with its ObjectId and lane paths, one level deeper through
            // subChildBuilder.
            var childBuilderString = childBuilder.ChildPrefix(complex: true) +
                              builder
                                  .Value("Negative", set.IsNegative)
                                  .Collection(
                                      "Values:",
                                      set.Values,
                                      item =>
                                      {
                                          var value = builder.Context?.GetSwimlaneLogItem(item);
                                          if (value == null)
                                              return "NotFound: " + builder.Context?.FormatDocument(ObjectType.SwimlaneGroup, item);

                                          var subChildBuilder = childBuilder.CreateChild();
                                          return subChildBuilder.ChildPrefix(complex: true) +
                                                 subChildBuilder
                                                     .Value("Value", value.ObjectId)
                                                     .Collection(
                                                         "Lanes",
                                                         value.Paths) +
                                                 subChildBuilder.ChildSuffix(complex: true);
                                      }) +
                              builder.ChildSuffix(complex: true);
            return childBuilderString;
        }


        public static LogBuilder CustomFilters<TCollection>([NotNull] this LogBuilder builder, [CanBeNull] DataProcessingLogContext logContext, [NotNull] string name, IEnumerable<KeyValuePair<DrillDownKey, TCollection>> values, Func<DrillDownKey, string> key = null) where TCollection : IEnumerable<FilterValue>
        {
            return builder.MultiDictionaryWithKey<DrillDownKey, TCollection, FilterValue>(
                name,
                values,
                (itemKey, itemValue) =>
                {
                    // Without a context no names can be resolved, so the whole value collection
                    // uses its default string.
                    if (logContext == null)
                        return itemValue.ToString();

                    Func<object, string> subValueFormatter;
                    switch (itemKey.Kind)
                    {
                        case DrillDownKind.SwimlaneGroup:
                            subValueFormatter = item =>
                            {
                                if (item == null)
                                    return "<Undefined>";
                                // Swimlane filter values are expected to be Guids here; a value of
                                // another type would make this cast throw.
                                var groupId = (Guid) item;
                                // The shared "other" group has no document to look up, so it is
                                // printed as a fixed marker.
                                if (groupId == SwimlaneGroup.OtherGroupId)
                                    return "<Other>";

                                var value = logContext.GetSwimlaneLogItem(groupId);
                                if (value == null)
                                    return "NotFound: " + logContext.FormatDocument(ObjectType.SwimlaneGroup, groupId);

                                return string.Join(", ", value.Paths);
                            };
                            break;
                        case DrillDownKind.ProcessFilterDefinition:
                            subValueFormatter = item =>
                            {
                                if (item == null)
                                    return "<Undefined>";
                                // The definition is found from the key rather than the item; the
                                // item only supplies the true/false state that decides negation.
                                var value = logContext.GetProcessFilterDefinitionLogItem(itemKey.ProcessFilterDefinitionId);
                                if (value == null)
                                    return "NotFound: " + logContext.FormatDocument(ObjectType.ProcessFilterDefinition, itemKey.ProcessFilterDefinitionId.Id);
                                var processId = itemKey.ProcessId;
                                var result = value.Expression.ToExpressionString(processId, builder?.FormatProvider);
                                // A false item wraps the rendered expression as "!(…)", and a true
                                // item prints it unchanged.
                                if (!Convert.ToBoolean(item))
                                    return $"!({result})";
                                return result;
                            };
                            break;
                        default:
                            // Other kinds pass a null formatter, which leaves the value formatting
                            // to the collection's ToString overload.
                            subValueFormatter = null;
                            break;
                    }

                    return itemValue.ToString(subValueFormatter);
                },
                key);
        }

        public static string ToLogString(this DateTimeInterval value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Values at exact midnight print as "yyyy-MM-dd" and all others as "yyyy-MM-dd
            // HH:mm:ss", always with the invariant culture.
            string Format(DateTime item)
                => item.TimeOfDay != TimeSpan.Zero
                    ? item.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    : item.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            // Any bound at or beyond the infinity sentinels prints as "<Infinity>", so an interval
            // open on both ends gives "<Infinity> - <Infinity>".
            var from = value.From <= DateTimeInterval.InfinityFrom ? "<Infinity>" : Format(value.From);
            var to = value.To >= DateTimeInterval.InfinityTo ? "<Infinity>" : Format(value.To);

            return from + " - " + to;
        }
    }
}
