/*
 * Provides extension helpers for process step paths and for building process reader parameters out
 * of query parameters. A path is a sequence of step ids written as "<step>" tokens, and collapsing
 * a path removes consecutive repeats. Parsing reads either that bracketed form or a compact
 * "step/count-step" form back into a ProcessStepSequence. Custom id and value filters keyed by
 * DrillDownKey become ObjectExpression filters or swimlane-group ValuesSet sets. The
 * GetDependedProcessReaderParameters overloads build one ProcessReaderParameters per
 * ProcessFilterKey for each linked process, and WithSwimlaneGroupsAndProcessFilterDefinitions then
 * syncs the swimlane groups and filter definitions that the drilldowns of those readers need.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	public static class ProcessExtensions
	{
		#region Stuff

		/// <summary>
		/// ParseSequence splits on these two characters, so "&lt;3&gt;&lt;5&gt;" yields the tokens
		/// "3" and "5" once the empty entries are dropped. StepPrefix and StepSuffix are
		/// compile-time constants, so declaring them after this field does not leave it holding
		/// default chars.
		/// </summary>
		private static readonly char[] SequenceSeparators = {StepPrefix, StepSuffix};

		/// <summary>
		/// A path entry with this value is rendered by ToPatternString as the caller's wildcard
		/// symbol rather than as "&lt;-1&gt;".
		/// </summary>
		public static readonly int AnyStepId = -1;

		private const char StepPrefix = '<';

		private const char StepSuffix = '>';

		/// <summary>
		/// Steps 0 to 1023 reuse a cached string from StepItems. Any other step builds a new string
		/// on each call.
		/// </summary>
		private const int StepItemsArraySize = 1024;

		/// <summary>
		/// The invariant culture makes formatting and parsing of step numbers independent of the
		/// current thread culture, so a written path always parses back the same way.
		/// </summary>
		private static readonly IFormatProvider StepFormatProvider = CultureInfo.InvariantCulture;

		/// <summary>
		/// Compares paths exactly as given, without collapsing them. The collapsed comparer
		/// delegates to it after collapsing both sides.
		/// </summary>
		public static EqualityComparer<IReadOnlyList<int>> ExpandedPathEqualityComparer { get; } =
			Comparers.CollectionReadOnly<IReadOnlyList<int>, int>();

		/// <summary>
		/// Two paths are equal here when they collapse to the same sequence. For example, [1,1,2]
		/// and [1,2,2] both collapse to [1,2]. Hashing also uses the collapsed form, so equal paths
		/// always get equal hash codes.
		/// </summary>
		[Serializable]
		private sealed class ProcessCollapsedPathEqualityComparer : EqualityComparer<IReadOnlyList<int>>
		{
			/// <summary>
			/// Every instance of this comparer is equal to every other one under Equals(object), so
			/// a constant hash keeps that override consistent.
			/// </summary>
			private const int HashCode = 13;

			public override int GetHashCode(IReadOnlyList<int> obj)
			{
				// IReadOnlyList<int> binds to the IReadOnlyCollection<int> overload of
				// CollapsePathCore, which returns a new list and leaves the input unchanged.
				var collapsedPath = CollapsePathCore(obj);
				return ExpandedPathEqualityComparer.GetHashCode(collapsedPath);
			}

			public override bool Equals(IReadOnlyList<int> x, IReadOnlyList<int> y)
			{
				var collapsedPathX = CollapsePathCore(x);
				var collapsedPathY = CollapsePathCore(y);
				return ExpandedPathEqualityComparer.Equals(collapsedPathX, collapsedPathY);
			}

			public override int GetHashCode()
			{
				return HashCode;
			}

			public override bool Equals(object obj)
			{
				return obj is ProcessCollapsedPathEqualityComparer;
			}
		}

		/// <summary>
		/// Shared single instance. GetPathEqualityComparer picks between this comparer and
		/// ExpandedPathEqualityComparer.
		/// </summary>
		public static EqualityComparer<IReadOnlyList<int>> CollapsedPathEqualityComparer { get; } =
			new ProcessCollapsedPathEqualityComparer();

		/// <summary>
		/// Holds the precomputed strings "&lt;0&gt;" through "&lt;1023&gt;". Static initializers
		/// run in textual order, so this must stay below StepFormatProvider and SequenceSeparators'
		/// constants, because BuildPathStepItem reads StepFormatProvider.
		/// </summary>
		private static string[] StepItems { get; } =
			Enumerable.Range(0, StepItemsArraySize).Select(BuildPathStepItem).ToArray();
		#endregion Stuff

		/// <summary>
		/// Extension on bool: true selects the collapsing comparer and false selects the exact
		/// comparer.
		/// </summary>
		public static EqualityComparer<IReadOnlyList<int>> GetPathEqualityComparer(this bool collapsed)
		{
			return collapsed ? CollapsedPathEqualityComparer : ExpandedPathEqualityComparer;
		}

		#region Collapse

		/// <summary>
		/// Each public overload returns the same shape of collection it receives. Each one throws
		/// on null, whereas the Core methods return null or an empty sequence.
		/// </summary>
		public static IList<int> CollapsePath(this ICollection<int> path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}

			return CollapsePathCore(path);
		}

		public static IReadOnlyList<int> CollapsePath(this IReadOnlyCollection<int> path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}

			return CollapsePathCore(path);
		}

		/// <summary>
		/// The null check runs as soon as this method is called, because this method is not an
		/// iterator. The collapsing itself is deferred until the result is enumerated.
		/// </summary>
		public static IEnumerable<int> CollapsePath(this IEnumerable<int> path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}

			return CollapsePathCore(path);
		}

		/// <summary>
		/// Removes only consecutive duplicates, so [2,2,4,2] becomes [2,4,2] and the final 2 is
		/// kept. lastStep starts as null, and a null int? never equals an int, so the first step is
		/// always added. The input count is an upper bound on the result size.
		/// </summary>
		private static IList<int> CollapsePathCore(ICollection<int> path)
		{
			if (path == null)
			{
				return null;
			}

			var result = new List<int>(path.Count);
			int? lastStep = null;

			foreach (var step in path)
			{
				if (lastStep != step)
				{
					result.Add(step);
				}

				lastStep = step;
			}

			return result;
		}

		private static IReadOnlyList<int> CollapsePathCore(IReadOnlyCollection<int> path)
		{
			if (path == null)
			{
				return null;
			}

			var result = new List<int>(path.Count);
			int? lastStep = null;

			foreach (var step in path)
			{
				if (lastStep != step)
				{
					result.Add(step);
				}

				lastStep = step;
			}

			return result;
		}

		/// <summary>
		/// Lazy form of the same collapse. Steps are yielded while the source is being enumerated,
		/// and a null source yields nothing.
		/// </summary>
		private static IEnumerable<int> CollapsePathCore(IEnumerable<int> path)
		{
			if (path == null)
			{
				yield break;
			}

			int? lastStep = null;

			foreach (var step in path)
			{
				if (lastStep != step)
				{
					yield return step;
				}

				lastStep = step;
			}
		}
		#endregion Collapse

		/// <summary>
		/// Returns the run length of each collapsed step, aligned with CollapsePath's output. For
		/// example, [2,2,4,2] gives [2,1,1]: the first step starts a run of 1, the repeat
		/// increments it to 2, and each change appends a new 1. An empty path gives an empty list.
		/// </summary>
		public static IReadOnlyList<int> GetCollapsedPathLength(this IReadOnlyCollection<int> expandedPath)
		{
			if (expandedPath == null)
			{
				throw new ArgumentNullException(nameof(expandedPath));
			}

			var result = new List<int>(expandedPath.Count);
			var lastExpandedStep = default(int?);
			foreach (int step in expandedPath)
			{
				if (lastExpandedStep != step)
				{
					result.Add(1);
				}
				else
				{
					// The else branch runs only after at least one step has been added, so result
					// is never empty here.
					result[result.Count - 1]++;
				}

				lastExpandedStep = step;
			}

			return result;
		}

		/// <summary>
		/// For example, 5 returns the cached "&lt;5&gt;". Negative steps, such as AnyStepId giving
		/// "&lt;-1&gt;", and steps of 1024 or more are built on demand.
		/// </summary>
		public static string ToPathStepItem(this int step)
		{
			if (step >= 0 && step < StepItems.Length)
			{
				return StepItems[step];
			}

			return BuildPathStepItem(step);
		}

		private static string BuildPathStepItem(int step)
		{
			return StepPrefix + step.ToString(StepFormatProvider) + StepSuffix;
		}

		/// <summary>
		/// Concatenates the step tokens with no separator, so [2,4,4] becomes
		/// "&lt;2&gt;&lt;4&gt;&lt;4&gt;". A null path gives the same empty string as an empty one.
		/// </summary>
		public static string ToSequenceString(this IEnumerable<int> path)
		{
			if (path == null)
			{
				return string.Empty;
			}

			var buffer = new StringBuilder();
			foreach (int step in path)
			{
				buffer.Append(ToPathStepItem(step));
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Length includes both brackets. For example, step 12 renders as "&lt;12&gt;" and gives 4.
		/// </summary>
		public static int GetPathStepLength(int step)
		{
			return ToPathStepItem(step).Length;
		}

		/// <summary>
		/// The expression must evaluate to a constant. Otherwise this throws
		/// InvalidOperationException with the expression text, and the constant is then converted
		/// to an int.
		/// </summary>
		public static int GetStepFromExpression(ObjectExpression expression)
		{
			if (expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			var constValue = ObjectExpressionCalculator.GetConstantValue(expression);
			if (!constValue.HasValue)
			{
				throw new InvalidOperationException($"Could not get step from expression: {expression}");
			}

			return ValueConverter.ToInt(constValue.Value);
		}

		/// <summary>
		/// Renders a path as ToSequenceString does, except that AnyStepId entries become
		/// anyStepSymbol. For example, [2,-1,5] with "*" gives "&lt;2&gt;*&lt;5&gt;". Appending a
		/// null prefix or postfix to the StringBuilder adds nothing.
		/// </summary>
		public static string ToPatternString(this IEnumerable<int> path, string anyStepSymbol, string prefix = null,
			string postfix = null)
		{
			if (path == null)
			{
				return string.Empty;
			}

			var buffer = new StringBuilder();
			buffer.Append(prefix);
			foreach (int step in path)
			{
				var item = step == AnyStepId ? anyStepSymbol : ToPathStepItem(step);
				buffer.Append(item);
			}

			buffer.Append(postfix);
			return buffer.ToString();
		}

		public static string ToSequenceString(params int[] path)
		{
			// AsEnumerable makes the argument an IEnumerable<int>. Passing the int[] directly
			// would bind back to this same params overload and recurse without end.
			return ToSequenceString(path.AsEnumerable());
		}

		/// <summary>
		/// Collapses first, then renders. For example, [2,2,4] becomes "&lt;2&gt;&lt;4&gt;".
		/// </summary>
		public static string ToCollapsedSequenceString(this IEnumerable<int> path)
		{
			if (path == null)
			{
				return string.Empty;
			}

			return ToSequenceString(CollapsePath(path));
		}

		#region Conversion

		/// <summary>
		/// Reads the bracketed form: "&lt;2&gt;&lt;4&gt;&lt;4&gt;" gives [2,4,4]. A null or empty
		/// value gives an empty sequence. A token that is not an integer makes int.Parse throw
		/// FormatException.
		/// </summary>
		public static ProcessStepSequence ParseSequence(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return new ProcessStepSequence();
			}

			return new ProcessStepSequence(value.Split(SequenceSeparators, StringSplitOptions.RemoveEmptyEntries)
				.Select(item => int.Parse(item, StepFormatProvider)));
		}

		/// <summary>
		/// The presence of '&lt;' selects the bracketed parser. Any other non-empty input is read
		/// as the compact form. For example, "2-4/2" gives fullPath "&lt;2&gt;&lt;4&gt;&lt;4&gt;"
		/// and collapsedPath "&lt;2&gt;&lt;4&gt;".
		/// </summary>
		public static void ConvertProcessPath(string sourcePath, out string fullPath, out string collapsedPath)
		{
			if (string.IsNullOrEmpty(sourcePath))
			{
				fullPath = string.Empty;
				collapsedPath = string.Empty;
				return;
			}

			var path = sourcePath.Contains(StepPrefix) ? ParseSequence(sourcePath) : ParseCompactFormatedSequence(sourcePath);
			fullPath = ToSequenceString(path);
			collapsedPath = ToCollapsedSequenceString(path);
		}

		/// <summary>
		/// In the compact form, '/' separates a step from its repeat count.
		/// </summary>
		private static readonly char[] CompactFormatedSequenceRepeatPrefixes = {'/'};

		/// <summary>
		/// '-' separates compact items. For this reason, a negative step cannot be written in the
		/// compact form.
		/// </summary>
		private static readonly char[] CompactFormatedSequenceSeparators = {'-'};

		/// <inheritdoc cref="ParseSequence" />
		/// <remarks>
		/// Generates sequence from compact formated string. Example: "2-4/2-5"
		/// </remarks>
		public static ProcessStepSequence ParseCompactFormatedSequence(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return new ProcessStepSequence();
			}

			// Every number in the compact form is parsed with the invariant culture, the same as
			// the bracketed form.
			Func<string, int> parse = str => int.Parse(str, StepFormatProvider);
			Func<string, IEnumerable<int>> parseRepeatedSteps = str =>
			{
				// Splitting with a limit of 2 turns "4/2" into ["4","2"]. For "4/2/3", the count
				// text becomes "2/3", which fails to parse.
				var parts = str.Split(CompactFormatedSequenceRepeatPrefixes, 2);
				int step = parse(parts[0]);
				if (parts.Length == 1)
				{
					return new[] {step};
				}

				int repeatCount = parse(parts[1]);
				// A repeat count of 0 contributes no steps. A negative count makes
				// Enumerable.Repeat throw ArgumentOutOfRangeException.
				return Enumerable.Repeat(step, repeatCount);
			};

			// For example, "2-4/2-5" gives [2,4,4,5]. Empty entries are dropped, so "2--5" gives
			// [2,5].
			return new ProcessStepSequence(value.Split(CompactFormatedSequenceSeparators, StringSplitOptions.RemoveEmptyEntries)
				.SelectMany(part => parseRepeatedSteps(part), (part, item) => item));
		}
		#endregion Conversion

		/// <summary>
		/// Overlays items on source and returns a read-only view. Items with a null value are
		/// skipped and never remove a key, and a later item overwrites an earlier one or the source
		/// value. For example, source {a:1} with items [(a,null),(b,2)] gives {a:1,b:2}. A null
		/// items argument returns source itself as read-only.
		/// </summary>
		public static ReadOnlyDictionary<TKey, TValue> MergeProperties<TKey, TValue>(this IDictionary<TKey, TValue> source,
			IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (items == null)
			{
				return source.AsReadOnly();
			}

			IDictionary<TKey, TValue> instanceProperties = null;
			foreach (var item in items)
			{
				// The dictionary to write to is produced by ToDictionary only when the first item
				// arrives, so an empty items sequence falls through to source.AsReadOnly().
				if (instanceProperties == null)
				{
					instanceProperties = source.ToDictionary();
				}

				if (item.Value == null)
				{
					continue;
				}

				instanceProperties[item.Key] = item.Value;
			}

			return instanceProperties?.AsReadOnly() ?? source.AsReadOnly();
		}

		/// <summary>
		/// Collects the process ids of the custom id and value filter keys of the given kind. Each
		/// id is resolved through the project, or kept as given when ResolveObject returns null.
		/// Distinct runs after resolution, so two keys that resolve to the same process appear
		/// once. The query is deferred.
		/// </summary>
		private static IEnumerable<ObjectId> GetProcessesFromCustomFilters(this ReaderParameters parameters, Project project,
			DrillDownKind drilldownKind)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			return parameters.CustomIdFilters.Keys.Concat(parameters.CustomValueFilters.Keys)
				.Where(item => item.Kind == drilldownKind).Select(item =>
					project.ResolveObject(item.ProcessId) ?? item.ProcessId).Distinct();
		}

		/// <summary>
		/// Builds one SwimlaneGroups expression per process. Negative sets are wrapped in Not.
		/// Processes whose set is unrestricted are already excluded by GetSwimlaneGroupsValues.
		/// </summary>
		public static IReadOnlyDictionary<ObjectId, ObjectExpression> GetSwimlaneGroupsFilterExpressions(
			this ReaderParameters parameters, Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			return Pair.ChangeValueType(parameters.GetSwimlaneGroupsValues(project), item => item.Value.IsNegative
					? ObjectExpression.Not(ObjectExpression.SwimlaneGroups(item.Key, item.Value.Values as IEnumerable<ObjectId>))
					: (ObjectExpression)ObjectExpression.SwimlaneGroups(item.Key, item.Value.Values as IEnumerable<ObjectId>))
				.ToDictionary();
		}

		/// <summary>
		/// For each process named by a swimlane-group filter, this pairs the id and value filters
		/// under that process's SwimlaneGroup key with the project's swimlane groups for the
		/// process. The set is then computed, and processes whose set is All are dropped. project
		/// must be non-null, because GetProcessesFromCustomFilters throws otherwise.
		/// </summary>
		public static IReadOnlyDictionary<ObjectId, ValuesSet<ObjectId>> GetSwimlaneGroupsValues(this ReaderParameters parameters,
			Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			return parameters.GetProcessesFromCustomFilters(project, DrillDownKind.SwimlaneGroup).Select(processId =>
				{
					var key = DrillDownKey.SwimlaneGroup(processId);
					var ids = parameters.CustomIdFilters.GetValueOrDefault(key) ?? Sequence.EmptyReadOnlyList<FilterValue>();
					var names = parameters.CustomValueFilters.GetValueOrDefault(key) ?? Sequence.EmptyReadOnlyList<FilterValue>();
					var swimlaneGroups = project.SwimlaneGroups.GetAllByParent(processId);

					return new
					{
						processId,
						ids,
						names,
						swimlaneGroups = swimlaneGroups.Select(swimlaneGroup => ObjectId.SwimlaneGroup(swimlaneGroup))
					};
				}).Select(item => new
				{
					item.processId,
					values = GetSwimlaneGroupsValues(item.ids, item.names, item.swimlaneGroups)
				})
				.Where(item => !item.values.IsAll)
				.Select(item => Pair.Create(item.processId, item.values))
				.ToDictionary();
		}

		/// <summary>
		/// Returns null when the swimlane-group filters for this process do not restrict anything.
		/// Otherwise returns SwimlaneGroups over the chosen ids, negated for a negative set.
		/// </summary>
		public static ObjectExpression GetSwimlaneGroupsFilterExpression(this ProcessReaderParameters parameters,
			Project project = null)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var values = parameters.GetSwimlaneGroupsValues(project);
			if (values.IsAll)
			{
				return null;
			}

			var filter = ObjectExpression.SwimlaneGroups(parameters.ObjectId, values.Values as IEnumerable<ObjectId>);
			return values.IsNegative ? ObjectExpression.Not(filter) : filter;
		}

		public static ValuesSet<ObjectId> GetSwimlaneGroupsValues(this ProcessReaderParameters parameters, Project project = null)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var key = DrillDownKey.SwimlaneGroup(parameters.ObjectId);
			var ids = parameters.CustomIdFilters.GetValueOrDefault(key) ?? Enumerable.Empty<FilterValue>();
			var names = parameters.CustomValueFilters.GetValueOrDefault(key) ?? Enumerable.Empty<FilterValue>();
			// The swimlane groups carried in parameters win when any exist, even if none belongs
			// to this process, in which case the list is empty. The project is consulted only when
			// parameters carry none. With no project either, the list is empty.
			var swimlaneGroups = parameters.SwimlaneGroups.Any()
				? parameters.SwimlaneGroups.Where(item => item.ProcessId == parameters.ObjectId)
					.Select(item => item.ObjectId)
				: project?.SwimlaneGroups.GetAllByParent(parameters.ObjectId).Select(item => ObjectId.Create(item)) ??
				  Enumerable.Empty<ObjectId>();

			return GetSwimlaneGroupsValues(ids, names, swimlaneGroups);
		}

		/// <summary>
		/// The result is the intersection of the id-based set and the name-based set. With no
		/// usable filters of either kind, both sides are All and so is the result.
		/// </summary>
		private static ValuesSet<ObjectId> GetSwimlaneGroupsValues(IEnumerable<FilterValue> ids,
			IEnumerable<FilterValue> names, IEnumerable<ObjectId> allSwimlaneGroups)
		{
			if (ids == null)
			{
				throw new ArgumentNullException(nameof(ids));
			}

			if (allSwimlaneGroups == null)
			{
				throw new ArgumentNullException(nameof(allSwimlaneGroups));
			}

			// Maps every known swimlane group of the process to its name. Duplicate ids would make
			// ToDictionary throw.
			var nameById = allSwimlaneGroups.ToDictionary(item => item, item => item.Name);

			// Only Equal/WhereIn filters, which count as positive, and NotEqual/WhereNotIn
			// filters, which count as negative, are kept. Other filter types are ignored. Null
			// values are dropped and the rest must be Guid values. The Other group id maps to its
			// shared object, and any other id not found among the process's groups throws
			// InvalidOperationException.
			var filterBasedOnId = ids.Select(value => new {value, positivity = IsPositiveSwimlaneGroupFilter(value.FilterType)})
				.Where(a => a.positivity.HasValue).Select(a =>
				{
					var values = a.value.Values.Where(item => item != null).Cast<Guid>().Select(swimlaneGroupId =>
					{
						if (swimlaneGroupId == ProcessMetadata.OtherSwimlaneGroupObjectId.Id)
						{
							return ProcessMetadata.OtherSwimlaneGroupObjectId;
						}

						var id = ObjectId.SwimlaneGroup(swimlaneGroupId);
						if (!nameById.TryGetValue(id, out var name))
						{
							throw new InvalidOperationException($"Swimlane group {swimlaneGroupId} not found.");
						}

						return id.WithName(name);
					});

					// The flag passed is the inverse of positivity. For example, a NotEqual filter
					// on G1 builds a negative set of {G1}. Each set is then resolved against the
					// known groups plus the Other group. Sets that come out as All are dropped,
					// and the rest are intersected starting from All.
					return new {a, set = ValuesSet.Create(!a.positivity.Value, values)};
				}).Select(a => new {a, resolved = a.set.Resolve(nameById.Keys, ProcessMetadata.OtherSwimlaneGroupObjectId)})
				.Where(a => !a.resolved.IsAll).Select(a => a.resolved)
				.Aggregate(ValuesSet<ObjectId>.All, (acc, item) => acc & item);

			// Name filters are matched against group names instead of ids.
			var filterBasedOnName = Translate(names, nameById);
			return filterBasedOnId & filterBasedOnName;
		}

		/// <summary>
		/// Returns null for filter types that cannot be read as plain inclusion or exclusion, so
		/// the caller skips those filters.
		/// </summary>
		private static bool? IsPositiveSwimlaneGroupFilter(EFilterType filterType)
		{
			switch (filterType)
			{
				case EFilterType.Equal:
				case EFilterType.WhereIn:
					return true;
				case EFilterType.NotEqual:
				case EFilterType.WhereNotIn:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Reverses the key-to-value map so that each value lists all keys that share it. Each
		/// filter selects the keys whose value satisfies it, and the selections are intersected.
		/// For example, with A:"Sales", B:"Sales" and C:"Ops", a filter Equal "Sales" gives
		/// Positive{A,B}. Adding a second filter for "Ops" gives an empty positive set. With no
		/// filters the result is All.
		/// </summary>
		private static ValuesSet<TKey> Translate<TKey, TValue>(IEnumerable<FilterValue> filters,
			IEnumerable<KeyValuePair<TKey, TValue>> values)
		{
			if (filters == null)
			{
				throw new ArgumentNullException(nameof(filters));
			}

			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			IDictionary<TValue, IList<TKey>> reversed = values.ToMultiDictionary(item => item.Value, item => item.Key);
			var valuesSets = filters.Select(filter =>
				reversed.Where(item => filter.IsSatisfy(item.Key, EDatabaseType.Unknown_Database)).SelectMany(item => item.Value))
				.ToList();

			return valuesSets.Any() ? ValuesSet.Positive(valuesSets.Aggregate((acc, item) => acc.Intersect(item))) : ValuesSet<TKey>.All;
		}

		/// <summary>
		/// Builds one combined instance-filter expression per process from its
		/// ProcessFilterDefinition custom filters. Each definition is looked up in the project and
		/// converted for its own process. Processes whose combined filter is null are left out of
		/// the dictionary.
		/// </summary>
		public static IReadOnlyDictionary<ObjectId, ObjectExpression> GetInstanceFiltersExpressions(
			this ReaderParameters parameters, Project project, ReadOnlyDictionary<string, string> translationMap = null)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			Func<ObjectId, ObjectExpression> selector = objectId =>
			{
				var processFilterDefinition = project.ProcessFilterDefinitions[objectId];
				return DataProcessingFacade.ToExpression(processFilterDefinition.ProcessFilterOptions, project,
					processFilterDefinition.Process.ObjectId());
			};

			// A translation map is loaded for the request locale only when the caller gave none
			// and value filters exist, because only value filters compare against translated
			// "Yes"/"No" text.
			if (translationMap == null && parameters.CustomValueFilters.Any())
			{
				translationMap = project.LocalizationTables.GetTranslationMap(parameters.Locale);
			}

			// Grouping by process lets each process receive only its own id and value filters.
			// OrEmpty supplies an empty group when a process has filters of only one kind.
			var ids = parameters.CustomIdFilters.Where(item => item.Key.Kind == DrillDownKind.ProcessFilterDefinition)
				.GroupBy(item => item.Key.ProcessId).ToDictionary(item => item.Key);
			var values = parameters.CustomValueFilters.Where(item => item.Key.Kind == DrillDownKind.ProcessFilterDefinition)
				.GroupBy(item => item.Key.ProcessId).ToDictionary(item => item.Key);

			return GetProcessesFromCustomFilters(parameters, project, DrillDownKind.ProcessFilterDefinition)
				.Select(processId => new
				{
					processId,
					filter = GetCustomInstanceFiltersExpression(project.SourceId, selector,
						ids.GetValueOrDefault(processId).OrEmpty(), values.GetValueOrDefault(processId).OrEmpty(), translationMap)
				}).Where(a => a.filter != null).Select(a => Pair.Create(a.processId, a.filter)).ToDictionary();
		}

		/// <summary>
		/// ANDs the explicit InstanceFilter of the parameters with the expression built from their
		/// custom filter-definition filters.
		/// </summary>
		public static ObjectExpression GetInstanceFiltersExpression(this ProcessReaderParameters parameters,
			Project project = null, ReadOnlyDictionary<string, string> translationMap = null)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var customExpression = parameters.GetCustomInstanceFiltersExpression(project, translationMap);
			return ObjectExpression.AndAll(parameters.InstanceFilter, customExpression);
		}

		/// <summary>
		/// Builds the custom filter-definition expression for the single process in parameters.
		/// Definitions belonging to another process resolve to null and are skipped.
		/// </summary>
		public static ObjectExpression GetCustomInstanceFiltersExpression(this ProcessReaderParameters parameters,
			Project project = null, ReadOnlyDictionary<string, string> translationMap = null)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			Func<ObjectId, ObjectExpression> selector = objectId =>
			{
				// Definitions carried in the parameters are checked before the project. Without a
				// match in either, the selector returns null and that filter is ignored.
				if (parameters.ProcessFilterDefinitions.TryGetItem(objectId, out var item))
				{
					return item.ProcessId != parameters.ObjectId ? null : item.Expression;
				}

				if (project != null)
				{
					var processFilterDefinition = project.ProcessFilterDefinitions[objectId];
					if (processFilterDefinition.Process.ObjectId() != parameters.ObjectId)
					{
						return null;
					}

					return DataProcessingFacade.ToExpression(processFilterDefinition.ProcessFilterOptions, project,
						parameters.ObjectId);
				}

				return null;
			};

			// A translation map can be loaded only when a project is supplied, so without one the
			// value filters compare against the untranslated "Yes" and "No".
			if (translationMap == null && project != null && parameters.CustomValueFilters.Any())
			{
				translationMap = project.LocalizationTables.GetTranslationMap(parameters.Locale);
			}

			return GetCustomInstanceFiltersExpression(parameters.SourceId, selector, parameters.CustomIdFilters,
				parameters.CustomValueFilters, translationMap);
		}

		/// <summary>
		/// Each filter definition acts as a yes/no condition on an instance. For each filter value,
		/// positive means it accepts true (or the translated "Yes") and negative means it accepts
		/// false (or "No"). Accepting both adds no condition, accepting neither adds False, only
		/// positive adds the definition's expression, and only negative adds its Not. All results
		/// are ANDed together.
		/// </summary>
		private static ObjectExpression GetCustomInstanceFiltersExpression<TCollection>(SourceId sourceId,
			Func<ObjectId, ObjectExpression> selector, IEnumerable<KeyValuePair<DrillDownKey, TCollection>> ids,
			IEnumerable<KeyValuePair<DrillDownKey, TCollection>> values,
			ReadOnlyDictionary<string, string> translationMap = null) where TCollection : IEnumerable<FilterValue>
		{
			if (sourceId == null)
			{
				throw new ArgumentNullException(nameof(sourceId));
			}

			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			if (ids == null)
			{
				throw new ArgumentNullException(nameof(ids));
			}

			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			// With a map, a word that has no translation becomes the empty string rather than
			// staying untranslated.
			Func<string, string> translate = value =>
				translationMap == null
					? value
					: IxbeDor.Insight.DataDefs.Project.LocalizationTables.Translate(value, translationMap) ?? string.Empty;

			var translatedTrue = translate("Yes");
			var translatedFalse = translate("No");
			// The full domain of a value filter is the two translated words, while id filters use
			// the boolean domain in InstanceFilterAllValuesList.
			var translatedAllValuesList = new object[] {translatedTrue, translatedFalse}.AsReadOnly();

			// Filters are evaluated with the deploy database type of the source, so the comparison
			// semantics match that database.
			bool Satisfy(FilterValue filter, object filterValue) => filter.IsSatisfy(filterValue, sourceId.DeployDatabaseType);

			var byId = ids.Select(item => new {item.Key, item.Value, ById = true});
			var byValue = values.Select(item => new {item.Key, item.Value, ById = false});

			// Keys of any kind other than ProcessFilterDefinition are ignored. Each filter value
			// is first rewritten by ReduceNullFilterValues so that null tests become membership in
			// the two-value domain.
			var filters = byId.Concat(byValue).Where(item => item.Key.Kind == DrillDownKind.ProcessFilterDefinition)
				.Select(item => new {item, allValues = item.ById ? InstanceFilterAllValuesList : translatedAllValuesList})
				.SelectMany(item => item.item.Value.ReduceNullFilterValues(item.allValues), (item, value) => new {item, value})
				.Select(a => new {a, filter = selector(a.item.item.Key.ProcessFilterDefinitionId)}).Where(a => a.filter != null)
				.Select(a => new
				{
					a,
					negative = a.a.item.item.ById ? Satisfy(a.a.value, false) : Satisfy(a.a.value, translatedFalse)
				})
				.Select(a => new
				{
					a,
					positive = a.a.a.item.item.ById ? Satisfy(a.a.a.value, true) : Satisfy(a.a.a.value, translatedTrue)
				})
				.Where(a => !a.a.negative || !a.positive).Select(a => !(a.a.negative ^ a.positive)
					? ObjectExpression.False
					: !a.a.negative
						? a.a.a.filter
						: ObjectExpression.Not(a.a.a.filter));

			return ObjectExpression.AndAll(filters);
		}

		/// <summary>
		/// Domain used for id filters on filter definitions, whose values are compared as the
		/// booleans true and false.
		/// </summary>
		private static readonly ReadOnlyCollection<object> InstanceFilterAllValuesList =
			new object[] {true, false}.AsReadOnly();

		/// <summary>
		/// Applies the single-filter reduction to each filter lazily, keeping their order.
		/// </summary>
		private static IEnumerable<FilterValue> ReduceNullFilterValues(this IEnumerable<FilterValue> items,
			IEnumerable<object> allValues)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			return items.Select(item => ReduceNullFilterValues(item, allValues));
		}

		/// <summary>
		/// Rewrites null-based tests as In/NotIn over allValues so they can be checked against the
		/// domain values. For example, WhereIn{true,null} becomes NotIn({true,false} except
		/// {true,null}), that is NotIn{false}, and IsNull becomes NotIn of the whole domain. Equal
		/// and NotEqual require exactly one value, because Single throws otherwise. And/Or are
		/// rewritten recursively, and text or range comparisons pass through unchanged.
		/// </summary>
		private static FilterValue ReduceNullFilterValues(this FilterValue filter, IEnumerable<object> allValues)
		{
			if (filter == null)
			{
				throw new ArgumentNullException(nameof(filter));
			}

			if (allValues == null)
			{
				throw new ArgumentNullException(nameof(allValues));
			}

			switch (filter.FilterType)
			{
				case EFilterType.IsNull:
					return FilterValue.NotIn(allValues);
				case EFilterType.IsNotNull:
					return FilterValue.In(allValues);
				case EFilterType.Equal:
					return filter.Values.Single() == null ? FilterValue.NotIn(allValues) : filter;
				case EFilterType.NotEqual:
					return filter.Values.Single() == null ? FilterValue.In(allValues) : filter;
				case EFilterType.WhereIn:
					return filter.Values.Any(item => item == null) ? FilterValue.NotIn(allValues.Except(filter.Values)) : filter;
				case EFilterType.WhereNotIn:
					return filter.Values.Any(item => item == null) ? FilterValue.In(allValues.Except(filter.Values)) : filter;
				case EFilterType.And:
					return FilterValue.And(filter.Values.Cast<FilterValue>().ReduceNullFilterValues(allValues));
				case EFilterType.Or:
					return FilterValue.Or(filter.Values.Cast<FilterValue>().ReduceNullFilterValues(allValues));
				case EFilterType.Unknown:
				case EFilterType.Like:
				case EFilterType.Starts:
				case EFilterType.Ends:
				case EFilterType.Greater:
				case EFilterType.GreaterOrEqual:
				case EFilterType.Less:
				case EFilterType.LessOrEqual:
					return filter;
				default:
					// Filter types not listed above raise the exception built by
					// FilterValue.UnexpectedFilterType.
					throw FilterValue.UnexpectedFilterType(filter);
			}
		}

		#region Link functions

		/// <summary>
		/// An object counts as linked when at least one of its dimensions lists the process among
		/// its ProcessProperties.
		/// </summary>
		public static bool IsLinkedToProcess(this ObjectMetadata metadata, ObjectId processId)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}

			return metadata.Dimensions.IsLinkedToProcess(processId);
		}

		public static bool IsLinkedToProcess(this IEnumerable<DimensionMetadata> dimensions, ObjectId processId)
		{
			if (dimensions == null)
			{
				throw new ArgumentNullException(nameof(dimensions));
			}

			return dimensions.Any(item => item.ProcessProperties.Contains(processId));
		}

		/// <summary>
		/// Fetches the object through the project accessor for its object type and passes it, with
		/// its id, to MetadataService.GetMetadata.
		/// </summary>
		private static ObjectMetadata GetObjectMetadata(Project project, ObjectId objectId)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			return MetadataService.GetMetadata(project.GetAccessor(objectId.ObjectType).Get(objectId), objectId);
		}
		#endregion Link functions

		/// <summary>
		/// Returns the process property ids that step variable mappings fill from records. A
		/// mapping counts when its Direction includes the FromRecordToProcess flag. Ids shared by
		/// several steps appear once.
		/// </summary>
		public static IEnumerable<string> GetProcessKeys(this Process process)
		{
			if (process == null)
			{
				throw new ArgumentNullException(nameof(process));
			}

			return process.Steps.SelectMany(step => step.VariableMapping, (step, mapping) => new {step, mapping})
				.Where(a => a.mapping.Direction.HasFlag(ELinkDirection.FromRecordToProcess))
				.Select(a => a.mapping.ProcessPropertyId).Distinct();
		}

		/// <summary>
		/// Groups the process drilldowns by process id. Drilldowns whose key is not a process key
		/// are dropped.
		/// </summary>
		public static ReadOnlyDictionary<ObjectId, IReadOnlyList<ColumnDrillDown>> GetProcessDrilldownsMap(
			this IEnumerable<ColumnDrillDown> drilldowns)
		{
			if (drilldowns == null)
			{
				throw new ArgumentNullException(nameof(drilldowns));
			}

			return drilldowns.Where(item => item.Key.IsProcess).GroupBy(item => item.Key.ProcessId).ToDictionary(item => item.Key,
				item => item.ToList().AsReadOnlyList() as IReadOnlyList<ColumnDrillDown>).AsReadOnly();
		}

		[SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
		public static ReadOnlyDictionary<ProcessFilterKey, ProcessReaderParameters> GetDependedProcessReaderParameters(
			this ReaderParameters parameters, Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			// Creates an Instances reader for the key's process. It copies caching, locale,
			// logging, calendar, user filters, parameter values and process filters from the
			// parent parameters. Properties receive the process keys, and
			// ApplyProcessDrilldownFiltersToDrilldownValues is decided from the key's own filters.
			Func<ProcessFilterKey, ProcessReaderParameters> create = Lambda.Func((ProcessFilterKey key) =>
			{
				var process = project.Processes[key.ProcessId];
				var instance = new ProcessReaderParameters(project.SourceId, key.ProcessId, ProcessItemKind.Instances,
					parameters.Calendar)
				{
					DoNotCache = parameters.DoNotCache,
					Locale = parameters.Locale,
					IsLoggingEnabled = parameters.IsLoggingEnabled,
					ApplyProcessDrilldownFiltersToDrilldownValues = parameters.IsApplyProcessDrilldownFiltersToDrilldownValues(key),
					CustomCalendar = parameters.CustomCalendar
				};

				instance.UserFilters.Add(parameters.UserFilters);
				instance.ParameterValues.Add(parameters.ParameterValues);
				instance.Properties.Add(process.GetProcessKeys());
				instance.ProcessFilters.Add(parameters.ProcessFilters);
				return instance;
			});
			var parametersList = new Dictionary<ProcessFilterKey, ProcessReaderParameters>();
			#region Link detection

			// Metadata is looked up once per object, and link checks are memoized per (object,
			// process) pair. The pair is keyed by a Tuple, which compares by value.
			var getMetadata = Lambda.Memoize((ObjectId objectId) => GetObjectMetadata(project, objectId));
			var isTupleLinkedToProcess =
				Lambda.Memoize((Tuple<ObjectId, ObjectId> ids) => getMetadata(ids.Item1).IsLinkedToProcess(ids.Item2));
			var isObjectLinkedToProcess =
				Lambda.Func((ObjectId objectId, ObjectId processId) => isTupleLinkedToProcess(Tuple.Create(objectId, processId)));

			// A process is supported when any series object links to it. The drilldown filter's
			// order-by object also counts, and so do drilldown objects, but only when metric
			// readers are not used.
			var hasSupportedSeries = Lambda.Memoize((ObjectId processId) => parameters.Series.Any(item =>
				isObjectLinkedToProcess(item.ObjectId, processId)) ||
				(!parameters.UseMetricReaders &&
				parameters.DrillDowns.Any(item => isObjectLinkedToProcess(item.ObjectId, processId))) ||
				(parameters.DrillDownFilter != null && isObjectLinkedToProcess(parameters.DrillDownFilter.OrderBy.ObjectId, processId)));

			#endregion Link detection

			// With metric readers, each supported process drilldown goes to the unfiltered reader
			// of its process, created on first use.
			if (parameters.UseMetricReaders)
			{
				foreach (var drillDown in parameters.DrillDowns)
				{
					if (!drillDown.Key.IsProcess || !hasSupportedSeries(drillDown.Key.ProcessId))
					{
						continue;
					}

					var key = ProcessFilterKey.Create(drillDown.Key.ProcessId);
					parametersList.GetOrAdd(key, create).DrillDowns.Add(new QueryDrillDown(drillDown.Key));
				}
			}

			var ids = parameters.CustomIdFilters.Select(item => new {item.Key, item.Value, ById = true});
			var values = parameters.CustomValueFilters.Select(item => new {item.Key, item.Value, ById = false});

			// Custom id and value filters on supported processes are grouped by process and added
			// to that process's unfiltered reader. Each filter keeps its by-id or by-value origin.
			foreach (var filter in ids.Concat(values)
				.Where(item => item.Key.IsProcess && hasSupportedSeries(item.Key.ProcessId))
				.GroupBy(item => item.Key.ProcessId))
			{
				var key = ProcessFilterKey.Create(filter.Key);
				var reader = parametersList.GetOrAdd(key, create);

				foreach (var item in filter)
				{
					(item.ById ? reader.CustomIdFilters : reader.CustomValueFilters).Add(item.Key, item.Value.AsEnumerable());
				}
			}

			// A process filter becomes its own reader only when no reader exists for its key yet.
			// Its Properties receive the process keys it does not already list.
			if (parameters.ProcessFilters.Any())
			{
				foreach (var processFilter in parameters.ProcessFilters)
				{
					var key = ProcessFilterKey.Create(processFilter.ObjectId);
					if (!parametersList.ContainsKey(key) && hasSupportedSeries(processFilter.ObjectId))
					{
						var process = project.Processes[processFilter.ObjectId];
						var reader = new ProcessReaderParameters(processFilter)
							{
								Properties = {process.GetProcessKeys().Except(processFilter.Properties)}
							};
						parametersList.Add(key, reader);
					}
				}
			}

			// For each series, the process filters and process-kind filters whose process links to
			// the series object are grouped by process. FullJoin then gives one key per process
			// found on either side, holding both lists. Distinct merges identical keys coming from
			// different series.
			foreach (var visit in parameters.Series.Select(series => new
					{
						series,
						filters = series.Filters
							.Where(filter => filter.Key.IsProcess && isObjectLinkedToProcess(series.ObjectId, filter.Key.ProcessId))
							.GroupBy(filter => filter.Key.ProcessId)
					})
				.Select(a => new
				{
					a,
					processFilters = a.series.ProcessFilters
						.Where(filter => isObjectLinkedToProcess(a.series.ObjectId, filter.ObjectId))
						.GroupBy(filter => filter.ObjectId)
				})
				.SelectMany(a => Sequence.FullJoin(a.a.filters, a.processFilters, item => item.Key, item => item.Key,
					(left, right, key) => ProcessFilterKey.Create<IReadOnlyList<FilterValue>>(key,
						Sequence.GetReadOnlyCollection(left), Sequence.GetReadOnlyCollection(right))))
				.Distinct())
			{
				// The filtered reader also takes the drilldowns of the unfiltered reader for the
				// same process when that reader exists. That reader must already have been filled
				// by the steps above.
				var reader = create(visit);
				reader.CustomIdFilters.Add(visit.Filters);
				reader.ProcessFilters.Add(visit.ProcessFilters);

				var existing = parametersList.GetValueOrDefault(visit.WithoutFilters());
				if (existing != null)
				{
					reader.DrillDowns.Add(existing.DrillDowns);
				}

				parametersList.Add(visit, reader);
			}

			// For readers that apply drilldown filters to drilldown values, every process filter
			// key that is not already a drilldown of the reader is added as a drilldown.
			foreach (var readers in parametersList.Values.Where(item => item.ApplyProcessDrilldownFiltersToDrilldownValues))
			{
				readers.DrillDowns.Add(readers.CustomIdFilters.Keys.Concat(readers.CustomValueFilters.Keys).Distinct()
					.Where(key => key.IsProcess && hasSupportedSeries(key.ProcessId) && !readers.DrillDowns.Contains(key))
					.Select(key => new QueryDrillDown(key)).ToList());
			}

			// Each reader passes through WithSwimlaneGroupsAndProcessFilterDefinitions, so each
			// one carries the swimlane groups and filter definitions its drilldowns need.
			return parametersList.ToDictionary(item => item.Key, item => item.Value.WithSwimlaneGroupsAndProcessFilterDefinitions(project))
				.AsReadOnly();
		}

		[ExcludeFromCodeCoverage]
		public static ReadOnlyDictionary<ProcessFilterKey, ProcessReaderParameters> GetDependedProcessReaderParameters(
			this ObjectQueryParameters parameters, Project project, IEnumerable<QuerySeries> serieses = null,
			bool isExpandOtherProcesses = false)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			// Explicit series are copied into a list once. Without them, the query's own series
			// are used.
			serieses = (IReadOnlyList<QuerySeries>)serieses?.ToList() ?? parameters.Serieses;

			// Like the ReaderParameters variant, but this reader also receives the query's
			// swimlane groups for this process and all of its filter definitions.
			Func<ObjectId, ProcessReaderParameters> create = Lambda.Func((ObjectId processId) =>
			{
				var process = project.Processes[processId];
				var instance = new ProcessReaderParameters(project.SourceId, processId, ProcessItemKind.Instances,
					parameters.Calendar)
				{
					Locale = parameters.Locale, CustomCalendar = parameters.CustomCalendar
				};

				instance.UserFilters.Add(parameters.UserFilters);
				instance.ParameterValues.Add(parameters.Parameters);
				instance.Properties.Add(process.GetProcessKeys());
				instance.ProcessFilters.Add(parameters.ProcessFilters);
				instance.SwimlaneGroups.Add(parameters.SwimlaneGroups.Where(item => item.ProcessId == processId));
				instance.ProcessFilterDefinitions.Add(parameters.ProcessFilterDefinitions);
				return instance;
			});
			var instances = new Dictionary<ObjectId, ProcessReaderParameters>();

			#region Link detection

			// A process is supported when any series source, the query object, or the drilldown
			// filter's series source is linked to it.
			var hasSupportedSeries = Lambda.Memoize((ObjectId processId) =>
				HasLinksToProcess(parameters, objectId => GetObjectMetadata(project, objectId), processId));

			#endregion Link detection

			// Drilldowns are spread to process readers only when the queried object is not itself
			// a process.
			if (parameters.ObjectId?.ObjectType != ObjectType.Process)
			{
				foreach (var drillDown in parameters.DrillDowns)
				{
					if (!drillDown.Key.IsProcess || !hasSupportedSeries(drillDown.Key.ProcessId))
					{
						continue;
					}

					instances.GetOrAdd(drillDown.Key.ProcessId, create).DrillDowns.Add(new QueryDrillDown(drillDown.Key));
				}
			}

			foreach (var filter in parameters.CustomIdFilters)
			{
				if (!filter.Key.IsProcess || !hasSupportedSeries(filter.Key.ProcessId))
				{
					continue;
				}

				instances.GetOrAdd(filter.Key.ProcessId, create).CustomIdFilters.Add(filter.Key, filter.Value.AsEnumerable());
			}

			foreach (var filter in parameters.CustomValueFilters)
			{
				if (!filter.Key.IsProcess || !hasSupportedSeries(filter.Key.ProcessId))
				{
					continue;
				}

				instances.GetOrAdd(filter.Key.ProcessId, create).CustomValueFilters.Add(filter.Key, filter.Value.AsEnumerable());
			}

			foreach (var processFilter in parameters.ProcessFilters)
			{
				if (!instances.ContainsKey(processFilter.ObjectId) && hasSupportedSeries(processFilter.ObjectId))
				{
					var process = project.Processes[processFilter.ObjectId];
					var instance = new ProcessReaderParameters(processFilter)
					{
						Properties = {process.GetProcessKeys().Except(processFilter.Properties)}
					};

					instances.Add(processFilter.ObjectId, instance);
				}
			}

			// The candidate processes for a series come from its filter keys, from its process
			// filters and from every process with a reader so far. Only those linked to the series
			// object's metadata are kept.
			Func<QuerySeries, ObjectMetadata, IEnumerable<ObjectId>> getSeriesFilterProcesses = (querySeries, objectMetadata) =>
			{
				var seriesFilterProcessIds = querySeries.Filters.Where(item => item.Key.IsProcess).Select(item => item.Key.ProcessId);
				var seriesProcessFilterIds = querySeries.ProcessFilters.Select(item => item.ObjectId);
				var instancesProcessIds = instances.Select(item => item.Key);
				return
					seriesFilterProcessIds.Concat(seriesProcessFilterIds).Concat(instancesProcessIds).Distinct()
						.Where(objectMetadata.IsLinkedToProcess);
			};

			var handledProcessFilterDefinitions = new HashSet<ObjectId>();
			var serieses2 = new Dictionary<ProcessFilterKey, ProcessReaderParameters>();

			// Only processes reached through a series appear in the result. Readers built above
			// for a process no series links to are used only as templates.
			foreach (var link in from series in serieses
					 let objectMetadata = GetObjectMetadata(project, series.Source.ObjectId)
					 from processId in getSeriesFilterProcesses(series, objectMetadata)
					 let seriesParameters = instances.GetOrAdd(processId, create)
					 select new
					 {
						 // A ProcessOnDemand metric whose parent is this process is handled
						 // separately, because its readers come from that process's own depended
						 // parameters.
						 objectMetadata, series, processId, seriesParameters,
						 isProcessOnDemandMetric = objectMetadata is MetricObjectMetadata metricMetadata &&
						                           metricMetadata.MetricKind == MetricKind.ProcessOnDemand &&
						                           metricMetadata.ParentId == processId
					 })
			{
				if (!link.isProcessOnDemandMetric)
				{
					// Series with the same process, filters and process filters share a key, so
					// GetOrAdd builds one reader per key. Each reader is a copy of the process
					// reader plus the series filters.
					var key = ProcessFilterKey.Create(link.processId, link.series.Filters, link.series.ProcessFilters);
					serieses2.GetOrAdd(key, () =>
					{
						var reader = new ProcessReaderParameters(link.seriesParameters);
						reader.CustomIdFilters.Add(key.Filters);
						reader.ProcessFilters.Add(key.ProcessFilters);
						return reader;
					});
					continue;
				}

				// HashSet.Add returns false for a process already handled, so each on-demand
				// process is expanded once.
				if (!handledProcessFilterDefinitions.Add(link.processId))
				{
					continue;
				}

				// process on demand metric can require parameters to be shared with other depended processes
				foreach (var item in link.seriesParameters.GetDependedProcessReaderParameters(project, isExpandOtherProcesses))
				{
					// GetOrAdd keeps the first reader for a key, so these entries never replace
					// readers already added for a series.
					serieses2.GetOrAdd(item.Key, () => item.Value);
				}
			}

			return serieses2.AsReadOnly();
		}

		/// <summary>
		/// True when at least one process reader would be derived for the query.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public static bool HasDependedProcessReaderParameters(this ObjectQueryParameters parameters, Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			return GetDependedProcessReaderParameters(parameters, project).Any();
		}

		[ExcludeFromCodeCoverage]
		public static IEnumerable<ObjectId> GetDependedProcesses(this ObjectQueryParameters parameters,
			MetadataService metadataService)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (metadataService == null)
			{
				throw new ArgumentNullException(nameof(metadataService));
			}

			// The project is resolved from the query's source id. The result lists each process
			// with at least one derived reader once.
			var project = metadataService.GetProject(parameters.SourceId);
			return parameters.GetDependedProcessReaderParameters(project).Select(item => item.Key.ProcessId).Distinct();
		}

		public static IEnumerable<ObjectId> GetDependedProcesses(this ProcessReaderParameters parameters,
			MetadataService metadataService)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (metadataService == null)
			{
				throw new ArgumentNullException(nameof(metadataService));
			}

			// Same as the query overload, but starting from process reader parameters.
			var project = metadataService.GetProject(parameters.SourceId);
			return parameters.GetDependedProcessReaderParameters(project).Select(item => item.Key.ProcessId).Distinct();
		}

		#region Drilldown functions

		/// <summary>
		/// Gathers process drilldown keys from drilldowns, custom id and value filters, and series
		/// filters, each key once.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public static IEnumerable<DrillDownKey> GetAllProcessDrillDownKeys(this ObjectQueryParameters parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			return
				parameters.DrillDowns.Select(drillDown => drillDown.Key)
					.Concat(parameters.CustomIdFilters.Keys)
					.Concat(parameters.CustomValueFilters.Keys)
					.Concat(parameters.Serieses.SelectMany(item => item.Filters.Keys))
					.Where(key => key.IsProcess)
					.Distinct();
		}

		public static IEnumerable<DrillDownKey> GetAllProcessDrillDownKeys(this ProcessReaderParameters parameters)
		{
			return
				parameters.DrillDowns.Select(drillDown => drillDown.Key)
					.Concat(parameters.CustomIdFilters.Keys)
					.Concat(parameters.CustomValueFilters.Keys)
					.Concat(parameters.Serieses.SelectMany(item => item.Filters.Keys))
					.Where(key => key.IsProcess)
					.Distinct();
		}

		/// <summary>
		/// The objects checked are the series sources, the query object when present and the
		/// drilldown filter's series source. The method returns true as soon as one of them is
		/// linked to the process.
		/// </summary>
		[ExcludeFromCodeCoverage]
		private static bool HasLinksToProcess(this ObjectQueryParameters parameters, Func<ObjectId, ObjectMetadata> getObjectMetadata,
			ObjectId processId)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var objectIds =
				parameters.Serieses.Select(item => item.Source.ObjectId)
					.Concat(parameters.ObjectId.HasValue ? Sequence.Single(parameters.ObjectId.Value).AsEnumerable() : Enumerable.Empty<ObjectId>())
					.Concat(parameters.DrillDownFilter != null
						? Sequence.Single(parameters.DrillDownFilter.Series.Source.ObjectId).AsEnumerable()
						: Enumerable.Empty<ObjectId>())
					.Distinct();

			return objectIds.Any(item => IsLinkedToProcess(getObjectMetadata(item), processId));
		}

		#endregion Drilldown functions

		/// <summary>
		/// Walks the tree of process filters below these parameters. A filter for another process
		/// that the queried object links to becomes a reader keyed by that process. A filter for
		/// this same process contributes its instance-filter expression, from which the visitor
		/// collects InstanceFilterExpression nodes. Each collected node then becomes a reader keyed
		/// by its process and definition.
		/// </summary>
		public static ReadOnlyDictionary<ProcessFilterKey, ProcessReaderParameters> GetDependedProcessReaderParameters(
			this ProcessReaderParameters parameters, Project project, bool isExpandOtherProcesses = false)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var parametersList = new Dictionary<ProcessFilterKey, ProcessReaderParameters>();
			ISet<InstanceFilterExpression> allInstanceFilters = new HashSet<InstanceFilterExpression>();
			var visitor = new OtherInstanceFilterFinder(new OtherInstanceFilterFinder.Parameters
			{
				QueryParameters = parameters,
				Project = project,
				IsExpandOtherProcesses = isExpandOtherProcesses
			});

			var metadata = GetObjectMetadata(project, parameters.ObjectId);
			foreach (var processReaderParameters in parameters.ExpandProcessFilters(isExpandOtherProcesses))
			{
				if (processReaderParameters.ObjectId != parameters.ObjectId)
				{
					if (metadata.IsLinkedToProcess(processReaderParameters.ObjectId))
					{
						var key = ProcessFilterKey.Create(processReaderParameters.ObjectId);
						// The indexer lets a later filter for the same process replace an earlier
						// one.
						parametersList[key] = new ProcessReaderParameters(processReaderParameters);
					}
				}
				else
				{
					var instanceFilter = processReaderParameters.GetInstanceFiltersExpression(project);
					if (instanceFilter != null)
					{
						// The visitor returns the set to continue with, so the result is
						// reassigned rather than discarded.
						allInstanceFilters = visitor.Visit(instanceFilter, allInstanceFilters);
					}
				}
			}

			foreach (var item in allInstanceFilters)
			{
				var parametersRef = CreateInstanceFilterParameters(parameters, item, project, out var key);
				parametersList.Add(key, parametersRef);
			}

			return parametersList.AsReadOnly();
		}

		/// <summary>
		/// Depth-first, pre-order traversal of ProcessFilters. add decides whether a node is
		/// listed, and visitChildren decides whether its filters are explored. The visited set,
		/// using ProcessReaderParameters.EqualityComparer, stops repeats and cycles. The root is
		/// marked visited only when it is listed, so an unlisted root can still be reached again
		/// below itself.
		/// </summary>
		public static IReadOnlyCollection<ProcessReaderParameters> GetProcessFilters(this ProcessReaderParameters parameters,
			bool addFirst, Func<ProcessReaderParameters, bool> add, Func<ProcessReaderParameters, bool> visitChildren)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var visited = new HashSet<ProcessReaderParameters>(ProcessReaderParameters.EqualityComparer);
			var items = new List<ProcessReaderParameters>();
			if (addFirst && add(parameters))
			{
				visited.Add(parameters);
				items.Add(parameters);
			}

			// The lambda calls itself, so the variable must be declared before it is assigned.
			Action<ProcessReaderParameters> visit = null;
			visit = p =>
			{
				foreach (var item in p.ProcessFilters)
				{
					if (!visited.Add(item))
					{
						continue;
					}

					if (add(item))
					{
						items.Add(item);
					}

					if (visitChildren(item))
					{
						visit(item);
					}
				}
			};

			visit(parameters);

			return items.AsReadOnly();
		}

		/// <summary>
		/// Lists the root and every filter reachable from it. The children of a filter are explored
		/// only when it targets the same process, unless isExpandOtherProcesses is set. For
		/// example, root P with filters Q and P2 lists P, Q and P2, and then descends only into P2.
		/// </summary>
		public static IReadOnlyCollection<ProcessReaderParameters> ExpandProcessFilters(this ProcessReaderParameters parameters,
			bool isExpandOtherProcesses = false)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			return parameters.GetProcessFilters(true, _ => true, item => item.ObjectId == parameters.ObjectId || isExpandOtherProcesses);
		}

		/// <summary>
		/// Maps each supported transition time statistic to its TimeStatisticsKind. Any other value
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public static TimeStatisticsKind ToTimeStatisticsKind(this ETransitionTimeData timeData)
		{
			switch (timeData)
			{
				case ETransitionTimeData.Average:
					return TimeStatisticsKind.Average;
				case ETransitionTimeData.Deviation:
					return TimeStatisticsKind.StdDev;
				case ETransitionTimeData.Median:
					return TimeStatisticsKind.Median;
				case ETransitionTimeData.Percentile75:
					return TimeStatisticsKind.Percentile75;
				case ETransitionTimeData.Percentile90:
					return TimeStatisticsKind.Percentile90;
				default:
					throw new ArgumentOutOfRangeException(nameof(timeData), timeData, string.Empty);
			}
		}

		/// <summary>
		/// Public form that drops the key produced by the private overload.
		/// </summary>
		public static ProcessReaderParameters CreateInstanceFilterParameters(this ProcessReaderParameters parameters,
			InstanceFilterExpression expression, Project project)
		{
			return CreateInstanceFilterParameters(parameters, expression, project, out _);
		}

		/// <summary>
		/// Builds an Instances reader for the process named in the expression. It copies settings,
		/// user, parameter, dimension and process filters from the parent. The key pairs the
		/// process with the definition. The instance filter is the definition's options converted
		/// for that process, or null when the definition has none.
		/// </summary>
		private static ProcessReaderParameters CreateInstanceFilterParameters(this ProcessReaderParameters parameters,
			InstanceFilterExpression expression, Project project, out ProcessFilterKey key)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			var processId = expression.ProcessId;
			key = ProcessFilterKey.Create(processId, expression.ObjectId);
			var process = project.Processes[processId];
			var processFilterDefinition = project.ProcessFilterDefinitions[expression.ObjectId];
			var newParameters = new ProcessReaderParameters(parameters.SourceId, processId, ProcessItemKind.Instances,
				parameters.Calendar)
			{
				ComponentName = parameters.ComponentName,
				DoNotCache = parameters.DoNotCache,
				Locale = parameters.Locale,
				IsLoggingEnabled = parameters.IsLoggingEnabled,
				CustomCalendar = parameters.CustomCalendar
			};

			newParameters.UserFilters.Add(parameters.UserFilters);
			newParameters.ParameterValues.Add(parameters.ParameterValues);
			newParameters.Properties.Add(process.GetProcessKeys());
			newParameters.DimensionIdFilters.Add(parameters.DimensionIdFilters);
			newParameters.DimensionValueFilters.Add(parameters.DimensionValueFilters);
			newParameters.ProcessFilters.Add(parameters.ProcessFilters);
			newParameters.InstanceFilter = processFilterDefinition.ProcessFilterOptions == null
				? null
				: DataProcessingFacade.ToExpression(processFilterDefinition.ProcessFilterOptions, project, processId);
			return newParameters;
		}

		/// <summary>
		/// Supplies the expression calculator with the project, the locale and a copy of the
		/// parameter values.
		/// </summary>
		public static ObjectExpressionContextualVisitor<Optional<object>>.Parameters GetObjectExpressionCalculatorParameters(
			this ProcessReaderParameters parameters, Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var result = new ObjectExpressionContextualVisitor<Optional<object>>.Parameters
			{
				Project = project, Locale = parameters.Locale
			};

			result.ParameterValues.Add(parameters.ParameterValues);

			return result;
		}

		#region Filter functions

		public static bool IsApplyProcessDrilldownFiltersToDrilldownValues(this ReaderParameters parameters, ProcessFilterKey key)
		{
			return parameters.IsApplyProcessDrilldownFiltersToDrilldownValues(key.ProcessId, key.Filters, key.ProcessFilters);
		}

		/// <summary>
		/// Returns true only when every custom id filter for the process, including the extra
		/// filters, accepts null, and every value filter for it accepts the empty dimension value.
		/// Extra filters are added to the id filters only. With no filters for the process, both
		/// checks pass over empty sequences and the result is true.
		/// </summary>
		public static bool IsApplyProcessDrilldownFiltersToDrilldownValues(this ReaderParameters parameters,
			ObjectId processId, IEnumerable<KeyValuePair<DrillDownKey, IReadOnlyList<FilterValue>>> filters = null,
			IEnumerable<ProcessReaderParameters> processFilters = null)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			// this is the process itself, so this is not necessary to supply values for the drilldown choices as filter
			// values to the drilldown values reader query
			if (parameters.ProcessFilters.Concat(processFilters.OrEmpty()).Any(item => item.ObjectId == processId))
			{
				return false;
			}

			var customIdFilterValues = parameters.CustomIdFilters.Concat(filters.OrEmpty()).Where(items =>
				items.Key.IsProcess && items.Key.ProcessId == processId).SelectMany(items => items.Value,
				(items, filter) => filter);
			var customValueFilterValues = parameters.CustomValueFilters.Where(items =>
				items.Key.IsProcess && items.Key.ProcessId == processId).SelectMany(items => items.Value,
				(items, filter) => filter);

			return customIdFilterValues.All(item => item.IsSatisfy(null, parameters.ConnectionInformation.DatabaseType)) &&
				customValueFilterValues.All(item => true.Equals(item.IsSatisfyValues(parameters.ConnectionInformation.DatabaseType,
					null, parameters.EmptyDimensionValue)));
		}
		#endregion Filter functions

		/// <summary>
		/// Collects every process drilldown key of the query and of its derived process readers,
		/// then works out which swimlane groups and filter definitions those keys need. The
		/// original parameters are returned unchanged when both sets already match. Otherwise a
		/// copy is synced.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public static ObjectQueryParameters WithSwimlaneGroupsAndProcessFilterDefinitions(this ObjectQueryParameters parameters,
			Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var allDrilldowns = Enumerable.Concat(parameters.GetAllProcessDrillDownKeys(),
				parameters.GetDependedProcessReaderParameters(project).Values.SelectMany(item => item.GetAllProcessDrillDownKeys())).Distinct();
			var swimlanesAndFilterDefinitions = GetSwimlanesAndFilterDefinitions(project, allDrilldowns);
			if (!ShouldMergeQueryProcessItems(parameters.SwimlaneGroups, swimlanesAndFilterDefinitions.Item1) &&
			    !ShouldMergeQueryProcessItems(parameters.ProcessFilterDefinitions, swimlanesAndFilterDefinitions.Item2))
			{
				return parameters;
			}
			var newParameters = new ObjectQueryParameters(parameters, true);
			MergeQueryProcessItems(newParameters.SwimlaneGroups, swimlanesAndFilterDefinitions.Item1);
			MergeQueryProcessItems(newParameters.ProcessFilterDefinitions, swimlanesAndFilterDefinitions.Item2);
			return newParameters;
		}

		/// <summary>
		/// Same procedure for process reader parameters. Their own drilldown keys are included
		/// along with those of the depended readers.
		/// </summary>
		public static ProcessReaderParameters WithSwimlaneGroupsAndProcessFilterDefinitions(this ProcessReaderParameters parameters,
			Project project)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var allDrilldowns = parameters.GetDependedProcessReaderParameters(project).Values.Append(parameters)
				.SelectMany(item => item.GetAllProcessDrillDownKeys()).Distinct();
			var swimlanesAndFilterDefinitions = GetSwimlanesAndFilterDefinitions(project, allDrilldowns);
			if (!ShouldMergeQueryProcessItems(parameters.SwimlaneGroups, swimlanesAndFilterDefinitions.Item1) &&
				!ShouldMergeQueryProcessItems(parameters.ProcessFilterDefinitions, swimlanesAndFilterDefinitions.Item2))
			{
				return parameters;
			}

			var newParameters = new ProcessReaderParameters(parameters);
			MergeQueryProcessItems(newParameters.SwimlaneGroups, swimlanesAndFilterDefinitions.Item1);
			MergeQueryProcessItems(newParameters.ProcessFilterDefinitions, swimlanesAndFilterDefinitions.Item2);
			return newParameters;
		}

		/// <summary>
		/// Returns true when either side holds an item that the other lacks, that is, when a merge
		/// would change source.
		/// </summary>
		private static bool ShouldMergeQueryProcessItems<T>(KeyedItemCollection<ObjectId, T> source,
			ReadOnlyHashSet<T> items) where T : QueryProcessItem
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			foreach (var item in source)
			{
				if (!items.Contains(item))
				{
					return true;
				}
			}

			foreach (var item in items)
			{
				if (!source.Contains(item))
				{
					return true;
				}
			}

			return false;
		}

		private static void MergeQueryProcessItems<T>(KeyedItemCollection<ObjectId, T> source, ReadOnlyHashSet<T> items)
			where T : QueryProcessItem
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			// Delete from source if item is not in items
			var indexesToRemove = source.Zip(Enumerable.Range(0, source.Count), Pair.Create)
				.Where(item => !items.Contains(item.Key)).Select(item => item.Value).ToList();
			for (int i = indexesToRemove.Count - 1; i >= 0; i--)
			{
				source.RemoveAt(indexesToRemove[i]);
			}

			// Add items if item is not in source
			foreach (var item in items)
			{
				// Presence is checked by ObjectId, so an item whose id is already in source is not
				// added a second time.
				if (!source.Contains(item.ObjectId))
				{
					source.Add(item);
				}
			}
		}

		/// <summary>
		/// For swimlane-group drilldowns, collects every swimlane group of the drilldown's process
		/// that has ProcessLanes. For filter-definition drilldowns, collects the process's
		/// definitions that have both a Process and ProcessFilterOptions. Each set is deduplicated
		/// by object id.
		/// </summary>
		private static Tuple<ReadOnlyHashSet<QuerySwimlaneGroup>,
			ReadOnlyHashSet<QueryProcessFilterDefinition>> GetSwimlanesAndFilterDefinitions(Project project,
				IEnumerable<DrillDownKey> drilldowns)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			if (drilldowns == null)
			{
				throw new ArgumentNullException(nameof(drilldowns));
			}

			// The drilldowns are materialized once, because both queries below enumerate them.
			var materializedDrilldowns = drilldowns as IReadOnlyCollection<DrillDownKey> ?? drilldowns.ToList();
			var swimlanes = materializedDrilldowns.Where(key => key.Kind == DrillDownKind.SwimlaneGroup)
				.SelectMany(key => project.SwimlaneGroups.GetAllByParent(key.ProcessId),
					(key, item) => new {key, item})
				.Where(a => a.item.ProcessLanes != null).Select(a => QuerySwimlaneGroup.Create(a.item))
				.ToHashSet(QuerySwimlaneGroup.ByObjectIdEqualityComparer).AsReadOnly();

			var filterDefinitions = materializedDrilldowns.Where(key => key.Kind == DrillDownKind.ProcessFilterDefinition)
				.SelectMany(key => project.ProcessFilterDefinitions.GetAllByParent(key.ProcessId),
					(key, item) => new {key, item})
				.Where(a => a.item.Process != null && a.item.ProcessFilterOptions != null).Select(a => new
				{
					a,
					Process = project.Processes[a.item.Process]
				}).Select(a => QueryProcessFilterDefinition.Create(a.a.item, project))
				.ToHashSet(QueryProcessFilterDefinition.ByObjectIdEqualityComparer).AsReadOnly();

			return Tuple.Create(swimlanes, filterDefinitions);
		}
	}
}
