using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	#region Public Classes

	/// <summary>
	/// Represents extended process item that associated with step in process definition.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("InstanceId={InstanceId}, Step={Step}, Time={Changed}")]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class ProcessStepItem : ProcessItem
	{
		#region Construction

		static ProcessStepItem()
		{
			Factory = new Factory<ProcessStepItem>((i, p, a, t) => new ProcessStepItem(i, p, a, t));
			// Equality is decided by ProcessItem.EqualityComparer on the base view of each item.
			// Step name, key, ordinal and previous step or time count only if that comparer looks
			// at attributes.
			EqualityComparer = Comparers.Create<ProcessStepItem, ProcessItem>(item => item, ProcessItem.EqualityComparer);
		}

		/// <summary>
		/// Initializes an instance of <see cref="ProcessStepItem"/> class.
		/// </summary>
		/// <param name="instanceId">Globally unique identifier of process instance.</param>
		/// <param name="properties">Dictionary of values that gets stored in native process objects.</param>
		/// <param name="attributes">Dictionary of values that gets stored in boxed process objects.</param>
		/// <param name="translations">Dictionary of name aliases.</param>
		public ProcessStepItem(Guid instanceId, IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null)
			: base(instanceId, properties, attributes, translations)
		{
			// Runs after the base constructor has stored the attributes, since every step field is
			// read from them.
			Initialize();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the factory to create instances of <see cref="ProcessStepItem"/> class.
		/// </summary>
		public static Factory<ProcessStepItem> Factory { get; private set; }

		/// <summary>
		/// Gets the comparer for <see cref="ProcessStepItem"/> class that compares instances by instance identifiers, steps and time.
		/// </summary>
		public static EqualityComparer<ProcessStepItem> EqualityComparer { get; private set; }

		/// <summary>
		/// Gets the language-independent case-sensitive name of the process step.
		/// </summary>
		public Optional<string> StepName { get; private set; }

		/// <summary>
		/// Gets the logical step key or a custom tag distinguishing one step from others.
		/// </summary>
		public Optional<string> Key { get; private set; }

		/// <summary>
		/// Gets the previous process step.
		/// </summary>
		public Optional<int?> PreviousStep { get; private set; }

		/// <summary>
		/// Gets the positional ordinal (i.e., zero-based index) of the step in a business process.
		/// </summary>
		public Optional<int> Ordinal { get; private set; }

		/// <summary>
		/// Gets the time of a previous process step.
		/// </summary>
		public Optional<DateTime?> PreviousTime { get; private set; }

		#endregion

		#region Private Methods

		/// <summary>
		/// Caches the step fields read from Attributes. Their setters are private and only this
		/// method assigns them, so Attributes is their single source. A new step field must be read
		/// here and also written in the Update overload with named arguments.
		/// </summary>
		private void Initialize()
		{
			StepName = ProcessMetadata.GetOptional<string>(ProcessMetadata.StepName, Attributes);
			Key = ProcessMetadata.GetOptional<string>(ProcessMetadata.Key, Attributes);
			PreviousStep = ProcessMetadata.GetOptional<int?>(ProcessMetadata.PreviousStep, Attributes);
			Ordinal = ProcessMetadata.GetOptional<int>(ProcessMetadata.Ordinal, Attributes);
			PreviousTime = ProcessMetadata.GetOptional<DateTime?>(ProcessMetadata.PreviousTime, Attributes);
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Overrides <see cref="ProcessItem.UpdateCore"/>.
		/// </summary>
		protected override ProcessItem UpdateCore(IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null)
		{
			// Routes base-class updates through this type's Update, so the copy is still a
			// ProcessStepItem with its step fields rebuilt.
			return Update(properties, attributes, translations);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns an updated copy of <see cref="ProcessStepItem"/> with the specified values.
		/// </summary>
		/// <param name="violator">Specifies the new value of the correction flag in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="finished">Specifies the new value of the termination flag in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="created">Specifies the new value of the start time in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="changed">Specifies the new value of the change time in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="step">Specifies the new value of the process step number in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="stepName">Specifies the new value of the step name in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="key">Specifies the new value of the step key in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="previousStep">Specifies the new value of the previous step in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="ordinal">Specifies the new value of the step ordinal in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="previousTime">Specifies the new value of the previous process step time in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="properties">Specifies the new value of the properties in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="attributes">Specifies the new value of the attributes in the updated <see cref="ProcessStepItem"/> copy.</param>
		/// <param name="translations">Specifies the new value of the alias map in the updated <see cref="ProcessStepItem"/> copy.</param>
		public ProcessStepItem Update(Optional<bool> violator = default(Optional<bool>), Optional<bool> finished = default(Optional<bool>), Optional<DateTime> created = default(Optional<DateTime>), Optional<DateTime> changed = default(Optional<DateTime>),
			Optional<int> step = default(Optional<int>), Optional<string> stepName = default(Optional<string>), Optional<string> key = default(Optional<string>), Optional<int?> previousStep = default(Optional<int?>), Optional<int> ordinal = default(Optional<int>), Optional<DateTime?> previousTime = default(Optional<DateTime?>),
			IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null)
		{
			// Native values go in one dictionary and step fields in the extended one, matching
			// where Initialize reads them back. The capacity of 5 only presizes for the five named
			// values.
			var nativeItems = new Dictionary<string, object>(5);
			UpdateProperties(nativeItems, violator, finished, created, changed, step, properties);

			var extendedItems = new Dictionary<string, object>(5);
			// Attributes are copied in before the named step fields, so this order decides which
			// value is kept when a key is given both ways.
			UpdateItems(extendedItems, attributes);
			UpdateItem(extendedItems, ProcessMetadata.StepName.Key, stepName);
			UpdateItem(extendedItems, ProcessMetadata.Key.Key, key);
			UpdateItem(extendedItems, ProcessMetadata.PreviousStep.Key, previousStep);
			UpdateItem(extendedItems, ProcessMetadata.Ordinal.Key, ordinal);
			UpdateItem(extendedItems, ProcessMetadata.PreviousTime.Key, previousTime);

			// The three-dictionary overload merges these with the current values, so arguments
			// left unset keep their existing values.
			return Update(nativeItems, extendedItems, translations);
		}

		/// <summary>
		/// Returns an updated copy of <see cref="ProcessStepItem"/> with the specified process properties.
		/// </summary>
		/// <param name="properties">Specifies the new value of native properties. Null value means that properties remain unmodified.</param>
		/// <param name="attributes">Specifies the new value of extended properties. Null value means that properties remain unmodified.</param>
		/// <param name="translations">Specifies the new value of alias map. Null value means that property names remain unmodified.</param>
		/// <returns>An updated copy of <see cref="ProcessStepItem"/> object.</returns>
		public ProcessStepItem Update(IEnumerable<KeyValuePair<string, object>> properties = null, IEnumerable<KeyValuePair<string, object>> attributes = null, IEnumerable<KeyValuePair<string, object>> translations = null)
		{
			// Each merge combines the current values with the given ones, and a null argument
			// leaves that set unchanged. The instance identifier is always carried over, so Update
			// never changes it.
			properties = Properties.MergeProperties(properties);
			attributes = Attributes.Merge(attributes);
			translations = Translations.MergeProperties(translations);

			return new ProcessStepItem(InstanceId, properties, attributes, translations);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// The data contract serializer does not run constructors, and the step properties carry no
		/// data members, so after deserialization they would hold defaults. Rebuilding them from
		/// Attributes restores the values the constructor would have set.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			Initialize();
		}

		#endregion
	}

	/// <summary>
	/// Represents duration of a central step in business process normal flow.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public readonly struct StepDuration : IEquatable<StepDuration>
	{
		#region Construction

		/// <summary>
		/// Initializes an instance of <see cref="StepDuration"/> structure by specified values.
		/// </summary>
		/// <param name="step">Ordinal of central step in a business process.</param>
		/// <param name="duration">Duration of central step in a business process.</param>
		public StepDuration(int step, DateTimePeriod duration)
		{
			this.step = step;
			this.duration = duration;
		}

		#endregion

		#region Fields

		/// <summary>
		/// The serialized names are fixed here, so the private fields can be renamed freely.
		/// Changing a Name breaks existing serialized data.
		/// </summary>
		[DataMember(Name = "Step")]
		private readonly int step;

		[DataMember(Name = "Duration")]
		private readonly DateTimePeriod duration;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the ordinal of central step in a business process.
		/// </summary>
		public int Step { get { return step; } }

		/// <summary>
		/// Gets the duration of a central step in business process.
		/// </summary>
		public DateTimePeriod Duration { get { return duration; } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Overrides <see cref="object.Equals(object)"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A null or a value of another type gives false. Otherwise the cast unboxes a copy for
			// the typed comparison.
			return obj is StepDuration && Equals((StepDuration)obj);
		}

		/// <summary>
		/// Overrides <see cref="object.GetHashCode()"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash agrees with Equals because both use Step and Duration. Step 0 contributes
			// nothing, so it hashes the same as the duration alone.
			return Step ^ Duration.GetHashCode();
		}

		/// <summary>
		/// Returns friendly-format string of current StepDuration object.
		/// Example:
		/// Step = 10, Duration = 15s
		/// </summary>
		/// <returns>Returns string of current StepDuration object.</returns>
		public override string ToString()
		{
			return string.Format(
				"Step = {0}, Duration = {1}",
				Step,
				Duration);
		}

		#endregion

		#region Interface Implementation

		/// <summary>
		/// Determines whether the specified <see cref="StepDuration"/> is equal to the current one.
		/// </summary>
		public bool Equals(StepDuration other)
		{
			// Duration is compared with the == operator of DateTimePeriod.
			return other.Step == Step && other.Duration == Duration;
		}

		#endregion

		#region Public Operators

		/// <summary>
		/// Overrides <see cref="StepDuration.operator ==(StepDuration, StepDuration)"/>.
		/// </summary>
		public static bool operator ==(StepDuration left, StepDuration right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Overrides <see cref="StepDuration.operator !=(StepDuration, StepDuration)"/>.
		/// </summary>
		public static bool operator !=(StepDuration left, StepDuration right)
		{
			return !(left == right);
		}

		#endregion
	}

	/// <summary>
	/// Represents duration of a central step in business process normal flow with additional <see cref="Start"/> and <see cref="Stop"/> transition operator fields.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public struct TransitionDuration : IEquatable<TransitionDuration>
	{
		#region Construction

		/// <summary>
		/// Initializes an instance of <see cref="TransitionDuration"/> structure by specified values.
		/// </summary>
		/// <param name="start">Ordinal of central step in a business process.</param>
		/// <param name="stop">Ordinal of central step in a business process.</param>
		/// <param name="duration">Duration of central step in a business process.</param>
		public TransitionDuration(int start, int stop, DateTimePeriod duration)
		{
			this.start = start;
			this.stop = stop;
			this.duration = duration;
		}

		#endregion

		#region Fields

		/// <summary>
		/// As in StepDuration, the contract names, not the field names, define the serialized form.
		/// </summary>
		[DataMember(Name = "Start")]
		private readonly int start;

		[DataMember(Name = "Stop")]
		private readonly int stop;

		[DataMember(Name = "Duration")]
		private readonly DateTimePeriod duration;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the ordinal of central step in a business process.
		/// </summary>
		public int Start { get { return start; } }

		/// <summary>
		/// Gets the ordinal of central step in a business process.
		/// </summary>
		public int Stop { get { return stop; } }

		/// <summary>
		/// Gets the duration of a central step in business process.
		/// </summary>
		public DateTimePeriod Duration { get { return duration; } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Overrides <see cref="object.Equals(object)"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is TransitionDuration && Equals((TransitionDuration)obj);
		}

		/// <summary>
		/// Overrides <see cref="object.GetHashCode()"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// XOR lets different transitions share a hash. With the same duration, 1 -> 2 and 2 ->
			// 1 hash alike, and 3 -> 3 gives 3 ^ 3 = 0, leaving only the duration hash. Equals
			// still tells them apart.
			return Start ^ Stop ^ Duration.GetHashCode();
		}

		/// <summary>
		/// Returns friendly-format string of current TransitionDuration object.
		/// Example:
		/// 0 -> 1, Duration = 15s
		/// </summary>
		/// <returns>Returns string of current TransitionDuration object.</returns>
		public override string ToString()
		{
			return string.Format(
				"{0} -> {1}, Duration = {2}",
				Start,
				Stop,
				Duration);
		}

		#endregion

		#region Interface Implementation

		/// <summary>
		/// Determines whether the specified <see cref="TransitionDuration"/> is equal to the current one.
		/// </summary>
		public bool Equals(TransitionDuration other)
		{
			return other.Start == Start && other.Stop == Stop && other.Duration == Duration;
		}

		#endregion

		#region Public Operators

		/// <summary>
		/// Overrides <see cref="TransitionDuration.operator ==(TransitionDuration, TransitionDuration)"/>.
		/// </summary>
		public static bool operator ==(TransitionDuration left, TransitionDuration right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Overrides <see cref="TransitionDuration.operator !=(TransitionDuration, TransitionDuration)"/>.
		/// </summary>
		public static bool operator !=(TransitionDuration left, TransitionDuration right)
		{
			return !(left == right);
		}

		#endregion
	}

	/// <summary>
	/// Represents process query that reads content of <see cref="ProcessItemQuery.ProcessQuery"/> data source.
	/// </summary>
	public sealed class ProcessQuery : IQuerySource<SqlSelect>
	{
		#region Construction

		/// <summary>
		/// Initializes an instance of <see cref="ProcessQuery"/> class by specified parameters.
		/// </summary>
		/// <param name="query">Query target over a process data source.</param>
		/// <param name="instanceId">Expression representing globally unique process instance identifier.</param>
		/// <param name="properties">Dictionary of expressions representing values that gets stored in native process storage.</param>
		/// <param name="metadata">Metadata object containing information about process source.</param>
		/// <param name="attributes">Dictionary of expressions representing values that gets stored in boxed process attributes.</param>
		/// <param name="translations">Dictionary of expressions representing aliases for all processes properties and attributes.</param>
		/// <param name="queries">The underlying queries if any were used to build this query.</param>
		/// <param name="rowNumber">Expression representing row number in result set.</param>
		/// <param name="totalCount">Expression representing total number of rows, calculated for all result set pages.</param>
		public ProcessQuery(
			SqlSelect query,
			ProcessObjectMetadata metadata, ExpressionIndex instanceId, IEnumerable<KeyValuePair<string, ExpressionIndex>> properties,
			IEnumerable<KeyValuePair<string, ExpressionIndex>> attributes = null, IEnumerable<KeyValuePair<string, ExpressionIndex>> translations = null,
			IList<IQueryResult<ISqlQuery>> queries = null,
			ExpressionIndex rowNumber = null, ExpressionIndex totalCount = null)
		{
			// Only the query, metadata, instance identifier and properties are required. The
			// remaining arguments may be null.
			if (query == null)
				throw new ArgumentNullException("query");
			if (metadata == null)
				throw new ArgumentNullException("metadata");
			if (instanceId == null)
				throw new ArgumentNullException("instanceId");
			if (properties == null)
				throw new ArgumentNullException("properties");

			Query = query;

			Metadata = metadata;

			InstanceId = instanceId;
			// Properties must be assigned before Step and Time, which are looked up in it under
			// the Step and Changed metadata entries rather than passed in.
			Properties = properties.ToReadOnlyDictionary();

			Step = ProcessMetadata.GetOrDefault(ProcessMetadata.Step, Properties);
			Time = ProcessMetadata.GetOrDefault(ProcessMetadata.Changed, Properties);

			Attributes = attributes.ToReadOnlyDictionary();
			Translations = translations.ToReadOnlyDictionary();

			RowNumber = rowNumber;
			TotalCount = totalCount;

			Queries = queries.ToReadOnlyList();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the query target over a process data source.
		/// </summary>
		public SqlSelect Query { get; }

		/// <summary>
		/// Gets the expression representing globally unique process instance identifier.
		/// </summary>
		public ExpressionIndex InstanceId { get; }
		
		/// <summary>
		/// Gets the expression representing process step number.
		/// </summary>
		public ExpressionIndex Step { get; }
		
		/// <summary>
		/// Gets the expression representing process step time.
		/// </summary>
		public ExpressionIndex Time { get; }

		/// <summary>
		/// Gets the metadata object containing information about process source.
		/// </summary>
		public ProcessObjectMetadata Metadata { get; }

		/// <summary>
		/// Gets the dictionary of expressions representing values that gets stored in native process storage.
		/// </summary>
		public ReadOnlyDictionary<string, ExpressionIndex> Properties { get; }
		
		/// <summary>
		/// Gets the dictionary of expressions representing values that gets stored in boxed process attributes.
		/// </summary>
		public ReadOnlyDictionary<string, ExpressionIndex> Attributes { get; }

		/// <summary>
		/// Gets the dictionary of expressions representing aliases for all processes properties and attributes.
		/// </summary>
		public ReadOnlyDictionary<string, ExpressionIndex> Translations { get; }

		/// <summary>
		/// Gets the expression representing row number in result set.
		/// </summary>
		public ExpressionIndex RowNumber { get; }
		
		/// <summary>
		/// Gets the expression representing total number of rows, calculated for all result set pages.
		/// </summary>
		public ExpressionIndex TotalCount { get; }

		/// <summary>
		/// Gets an underlying queries if any were used to build this query.
		/// </summary>
		public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns another <see cref="ProcessQuery"/> that selects and aliases all properties of current query, wrapping it beforehand.
		/// </summary>
		/// <param name="offset">Column index offset. Useful for queries joined with past or future queries.</param>
		/// <param name="queries">Whether to also include the underlying queries if any were used to build this query.</param>
		public ProcessQuery Wrap(int offset = 0, bool queries = true)
		{
			// Every expression is re-aliased as a column of the current query. Columns are shifted
			// by offset so that a wrapped query joined with past or future queries keeps distinct
			// column indices.
			Func<ExpressionIndex, ExpressionIndex> aliasMap = item => item.Alias(Query, offset);

			ExpressionIndex instanceId = aliasMap(InstanceId);
			// Step and Time are not aliased here, because the constructor derives them again from
			// the aliased properties.
			Dictionary<string, ExpressionIndex> properties = Properties.ChangeValue(item => aliasMap(item.Value)).ToDictionary();
			Dictionary<string, ExpressionIndex> attributes = Attributes.ChangeValue(item => aliasMap(item.Value)).ToDictionary();
			Dictionary<string, ExpressionIndex> translations = Translations.ChangeValue(item => aliasMap(item.Value)).ToDictionary();

			// Row number and total count are optional and stay null when the current query has
			// none.
			ExpressionIndex rowNumber = RowNumber != null ? aliasMap(RowNumber) : null;
			ExpressionIndex totalCount = TotalCount != null ? aliasMap(TotalCount) : null;

			// A null row number or total count is dropped. Sorting by Index keeps the outer select
			// list in column index order.
			IEnumerable<ISqlExpression> expressions =
				new[] { instanceId, rowNumber, totalCount }
				.Concat(properties.Values)
				.Concat(attributes.Values)
				.Concat(translations.Values)
				.Where(item => item != null)
				.OrderBy(item => item.Index)
				.Select(item => item.Expression);

			// The new query selects from the current one. When queries is false, the underlying
			// queries are left out of the result.
			return new ProcessQuery(
				new SqlSelect(Query, expressions),
				Metadata, instanceId, properties, attributes, translations, queries ? Queries : null, rowNumber, totalCount);
		}

		#endregion
	}

	#endregion
}
