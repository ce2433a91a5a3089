using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Immutable description of one drill-down column in a query: a DrillDownKey plus optional
	/// translation, geo options and handling for absent values. Every property has a private
	/// setter, so changes go through the With* methods, which return copies.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing", IsReference = true)]
	public sealed class QueryDrillDown : IQueryColumn, IEquatable<QueryDrillDown>
	{
		/// <summary>
		/// Builds one shared instance for each time granularity. Each carries only its key; every
		/// other field keeps the constructor default.
		/// </summary>
		static QueryDrillDown()
		{
			Years = new QueryDrillDown(DrillDownKey.Years);
			Quarters = new QueryDrillDown(DrillDownKey.Quarters);
			Months = new QueryDrillDown(DrillDownKey.Months);
			Weeks = new QueryDrillDown(DrillDownKey.Weeks);
			Days = new QueryDrillDown(DrillDownKey.Days);
			Hours = new QueryDrillDown(DrillDownKey.Hours);
			Minutes = new QueryDrillDown(DrillDownKey.Minutes);
			Seconds = new QueryDrillDown(DrillDownKey.Seconds);
		}

		/// <summary>
		/// Every argument after key is optional. TranslationValues is always a newly constructed
		/// ItemDictionary filled from translationValues through its collection-initializer Add, so
		/// callers may pass another instance's dictionary, as the With* methods do.
		/// </summary>
		public QueryDrillDown(DrillDownKey key, ObjectReference? translation = null, GeoDrillDownOptions? geo = null, int index = default, int level = default, bool mandatory = false, EAbsentValuesFillType absentValuesFillType = default, object absentValuesFixedValue = default, IEnumerable<KeyValuePair<object, object>> translationValues = null)
		{
			Key = key;
			Translation = translation;
			GeoOptions = geo;
			Index = index;
			Level = level;
			IsMandatory = mandatory;
			AbsentValuesFillType = absentValuesFillType;
			AbsentValuesFixedValue = absentValuesFixedValue;
			TranslationValues = new ItemDictionary<object, object> { translationValues };
		}

		/// <summary>
		/// Built once and shared by Equals and GetHashCode, so both always use the same field list.
		/// TranslationValues is compared with a dedicated dictionary comparer rather than the
		/// dictionary's own Equals.
		/// </summary>
		private static EqualityComparer<QueryDrillDown> EqualityComparer { get; } = new ComparerBuilder<QueryDrillDown>()
			.AddEquality(item => item.Key)
			.AddEquality(item => item.Translation)
			.AddEquality(item => item.GeoOptions)
			.AddEquality(item => item.Index)
			.AddEquality(item => item.Level)
			.AddEquality(item => item.AbsentValuesFillType)
			.AddEquality(item => item.AbsentValuesFixedValue)
			.AddEquality<IDictionary<object, object>>(item => item.TranslationValues, Comparers.Dictionary<object, object>())
			.ToEqualityComparer();

		/// <summary>
		/// Set only by the static constructor; the private setter keeps callers from replacing the
		/// shared instance.
		/// </summary>
		public static QueryDrillDown Years { get; private set; }

		public static QueryDrillDown Quarters { get; private set; }

		public static QueryDrillDown Months { get; private set; }

		public static QueryDrillDown Weeks { get; private set; }

		public static QueryDrillDown Days { get; private set; }

		public static QueryDrillDown Hours { get; private set; }

		public static QueryDrillDown Minutes { get; private set; }

		public static QueryDrillDown Seconds { get; private set; }

		[DataMember]
		public DrillDownKey Key { get; private set; }

		/// <summary>
		/// With EmitDefaultValue false, a null or default value is left out of serialized output.
		/// Key and TranslationValues are always written.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public ObjectReference? Translation { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public GeoDrillDownOptions? GeoOptions { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public bool IsMandatory { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public int Index { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public int Level { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public EAbsentValuesFillType AbsentValuesFillType { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public object AbsentValuesFixedValue { get; private set; }

		[DataMember]
		public ItemDictionary<object, object> TranslationValues { get; private set; }

		/// <summary>
		/// Each With* method returns this when the value is unchanged, so no object is allocated.
		/// Otherwise it calls the constructor with every other field carried over.
		/// </summary>
		public QueryDrillDown WithKey(DrillDownKey value)
		{
			if (value == Key)
			{
				return this;
			}

			return new QueryDrillDown(value, Translation, GeoOptions, Index, Level, IsMandatory, AbsentValuesFillType, AbsentValuesFixedValue, TranslationValues);
		}

		/// <summary>
		/// Uses the nullable == operator, so two nulls match and a null never matches a value.
		/// </summary>
		public QueryDrillDown WithTranslation(ObjectReference? value)
		{
			if (value == Translation)
			{
				return this;
			}

			return new QueryDrillDown(Key, value, GeoOptions, Index, Level, IsMandatory, AbsentValuesFillType, AbsentValuesFixedValue, TranslationValues);

		}

		/// <summary>
		/// The parameter is not nullable, so this method can only set GeoOptions to a value, never
		/// to null.
		/// </summary>
		public QueryDrillDown WithGeoOptions(GeoDrillDownOptions value)
		{
			if (value == GeoOptions)
			{
				return this;
			}

			return new QueryDrillDown(Key, Translation, value, Index, Level, IsMandatory, AbsentValuesFillType, AbsentValuesFixedValue, TranslationValues);
		}

		public QueryDrillDown WithIndex(int value)
		{
			if (value == Index)
			{
				return this;
			}

			return new QueryDrillDown(Key, Translation, GeoOptions, value, Level, IsMandatory, AbsentValuesFillType, AbsentValuesFixedValue, TranslationValues);

		}

		public QueryDrillDown WithLevel(int value)
		{
			if (value == Level)
			{
				return this;
			}

			return new QueryDrillDown(Key, Translation, GeoOptions, Index, value, IsMandatory, AbsentValuesFillType, AbsentValuesFixedValue, TranslationValues);

		}

		public QueryDrillDown WithMandatory(bool value)
		{
			if (value == IsMandatory)
			{
				return this;
			}

			return new QueryDrillDown(Key, Translation, GeoOptions, Index, Level, value, AbsentValuesFillType, AbsentValuesFixedValue, TranslationValues);

		}

		public QueryDrillDown WithAbsentValuesFillType(EAbsentValuesFillType value)
		{
			if (value == AbsentValuesFillType)
			{
				return this;
			}

			return new QueryDrillDown(Key, Translation, GeoOptions, Index, Level, IsMandatory, value, AbsentValuesFixedValue, TranslationValues);

		}

		/// <summary>
		/// Object == is reference equality, so two separately boxed equal values count as
		/// different. For example, boxing 5 twice gives two references, and this method returns a
		/// new instance.
		/// </summary>
		public QueryDrillDown WithAbsentValuesFixedValue(object value)
		{
			if (value == AbsentValuesFixedValue)
			{
				return this;
			}

			return new QueryDrillDown(Key, Translation, GeoOptions, Index, Level, IsMandatory, AbsentValuesFillType, value, TranslationValues);

		}

		/// <summary>
		/// Has no unchanged check and always returns a new instance, because the dictionaries would
		/// have to be compared by content.
		/// </summary>
		public QueryDrillDown WithTranslationValues(IEnumerable<KeyValuePair<object, object>> value)
		{
			return new QueryDrillDown(Key, Translation, GeoOptions, Index, Level, IsMandatory, AbsentValuesFillType, AbsentValuesFixedValue, value);
		}

		/// <summary>
		/// Throws ArgumentNullException when parent is null. Each boolean passed to Value goes with
		/// the entry it precedes. For example, AbsentValuesFixedValue is paired with a test that
		/// the fill type is FixedValue.
		/// </summary>
		public string ToLogString(LogBuilder<QueryParametersLogContext> parent)
		{
			if (parent == null) throw new ArgumentNullException(nameof(parent));

			// The GeoOptions readers are lambdas, so GeoOptions.Value, which throws on an empty
			// nullable, is not read here. Each lambda is passed with its GeoOptions != null flag.
			var log = parent.CreateChild()
				.Value("Key", ToString())
				.Value("Index/Level", parent.Context.Parameters.IsRecordQuery(), $"{Index} / {Level}")
				.Value("IsMandatory", parent.Context.ShouldLogIsMandatory(), IsMandatory)
				.Value("AbsentValuesFillType", AbsentValuesFillType != default, AbsentValuesFillType)
				.Value("AbsentValuesFixedValue", AbsentValuesFillType == EAbsentValuesFillType.FixedValue, AbsentValuesFixedValue)
				.Value("GeoOptions.LayerId", GeoOptions != null, () => GeoOptions.Value.LayerId, parent.Context.FormatGeoLayer)
				.Value("GeoOptions.LinkByName", GeoOptions != null, () => GeoOptions.Value.LinkByName)
				.Dictionary("TranslationValues", TranslationValues);

			// Wraps the child builder's text between its prefix and suffix. The middle operand is
			// converted with the builder's ToString.
			return log.ChildPrefix() + log + log.ChildSuffix();
		}

		public override bool Equals(object obj)
		{
			// The as cast gives null for a non-QueryDrillDown, and that null goes to the comparer.
			return Equals(obj as QueryDrillDown);
		}

		public override int GetHashCode()
		{
			return EqualityComparer.GetHashCode(this);
		}

		/// <summary>
		/// Gives "Years" when there is no translation, and "Years : " followed by the translation's
		/// text when there is one.
		/// </summary>
		public override string ToString()
		{
			if (!Translation.HasValue)
			{
				return Key.ToString();
			}

			return $"{Key} : {Translation}";
		}

		public bool Equals(QueryDrillDown other)
		{
			return EqualityComparer.Equals(this, other);
		}

		/// <summary>
		/// The static object.Equals returns true for the same reference and false when only one
		/// side is null. Otherwise it calls the override, so this operator does not call itself.
		/// </summary>
		public static bool operator ==(QueryDrillDown left, QueryDrillDown right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(QueryDrillDown left, QueryDrillDown right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Collection of drill-downs with at most one item per DrillDownKey. It adds lookup, test,
	/// remove and fetch overloads that take a dimension id, an ETimeInterval or a Frequency.
	/// </summary>
	[Serializable]
	[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[KnownType(typeof(QueryDrillDown))]
	public sealed class QueryDrillDownCollection : KeyedItemCollection<DrillDownKey, QueryDrillDown>
	{
		public QueryDrillDownCollection()
		{

		}

		public QueryDrillDownCollection(IEnumerable<QueryDrillDown> items)
			: base(items)
		{

		}

		/// <summary>
		/// Each indexer builds a DrillDownKey from its argument and uses the base keyed indexer.
		/// </summary>
		public QueryDrillDown this[string dimensionId] => this[Key(dimensionId)];

		public QueryDrillDown this[Common.TypeUtils.ETimeInterval frequency] => this[Key(frequency)];

		public QueryDrillDown this[Frequency frequency] => this[Key(frequency)];

		private DrillDownKey Key(string dimensionId)
		{
			return new DrillDownKey(dimensionId);
		}

		private DrillDownKey Key(Common.TypeUtils.ETimeInterval frequency)
		{
			return new DrillDownKey(frequency);
		}

		/// <summary>
		/// Converts Frequency to ETimeInterval first, so a Frequency and its matching ETimeInterval
		/// resolve to the same key and the same entry.
		/// </summary>
		private DrillDownKey Key(Frequency frequency)
		{
			return Key(frequency.ToTimeInterval());
		}

		public bool Contains(string dimensionId)
		{
			return Contains(Key(dimensionId));
		}

		public bool Contains(Common.TypeUtils.ETimeInterval frequency)
		{
			return Contains(Key(frequency));
		}

		public bool Contains(Frequency frequency)
		{
			return Contains(Key(frequency));
		}

		public bool Remove(string dimensionId)
		{
			return Remove(Key(dimensionId));
		}

		public bool Remove(Common.TypeUtils.ETimeInterval frequency)
		{
			return Remove(Key(frequency));
		}

		public bool Remove(Frequency frequency)
		{
			return Remove(Key(frequency));
		}

		/// <summary>
		/// Declared new to hide the base member with the same name, adding key conversion from a
		/// dimension id. The other new overloads do the same for their key types.
		/// </summary>
		public new bool TryGetItem(string dimensionId, out QueryDrillDown value)
		{
			return base.TryGetItem(Key(dimensionId), out value);
		}

		public new bool TryGetItem(Common.TypeUtils.ETimeInterval frequency, out QueryDrillDown value)
		{
			return base.TryGetItem(Key(frequency), out value);
		}

		public new bool TryGetItem(Frequency frequency, out QueryDrillDown value)
		{
			return base.TryGetItem(Key(frequency), out value);
		}

		public new QueryDrillDown GetItemOrDefault(string dimensionId, QueryDrillDown @default = null)
		{
			return base.GetItemOrDefault(Key(dimensionId), @default);
		}

		public new QueryDrillDown GetItemOrDefault(Common.TypeUtils.ETimeInterval frequency, QueryDrillDown @default = null)
		{
			return base.GetItemOrDefault(Key(frequency), @default);
		}

		public new QueryDrillDown GetItemOrDefault(Frequency frequency, QueryDrillDown @default = null)
		{
			return base.GetItemOrDefault(Key(frequency), @default);
		}

		/// <summary>
		/// Where is deferred, so the filter runs when the result is enumerated and reflects the
		/// collection at that time, not when Timed was called.
		/// </summary>
		public IEnumerable<QueryDrillDown> Timed()
		{
			return Items.Where(item => item.Key.IsTimed);
		}

		public IEnumerable<QueryDrillDown> Dimensions()
		{
			return Items.Where(item => item.Key.IsDimension);
		}

		/// <summary>
		/// Passes this collection itself to the wrapper rather than a separate copy.
		/// </summary>
		public QueryDrillDownReadOnlyCollection AsReadOnly()
		{
			return new QueryDrillDownReadOnlyCollection(this);
		}

		/// <summary>
		/// Used by the base class to key each item. It throws on a null item, so a null cannot be
		/// keyed.
		/// </summary>
		protected override DrillDownKey GetKeyForItem(QueryDrillDown item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));

			return item.Key;
		}
	}

	/// <summary>
	/// Read-only wrapper that forwards the same dimension, ETimeInterval and Frequency overloads to
	/// the wrapped QueryDrillDownCollection.
	/// </summary>
	[Serializable]
	[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[KnownType(typeof(QueryDrillDown))]
	public sealed class QueryDrillDownReadOnlyCollection : ReadOnlyKeyedItemCollection<DrillDownKey, QueryDrillDown>
	{
		/// <summary>
		/// Builds the shared Empty instance once, over its own new empty collection.
		/// </summary>
		static QueryDrillDownReadOnlyCollection()
		{
			Empty = new QueryDrillDownReadOnlyCollection();
		}

		private QueryDrillDownReadOnlyCollection()
			: base(new QueryDrillDownCollection())
		{

		}

		public QueryDrillDownReadOnlyCollection(QueryDrillDownCollection items)
			: base(items)
		{

		}

		public static QueryDrillDownReadOnlyCollection Empty { get; private set; }

		/// <summary>
		/// Both constructors pass a QueryDrillDownCollection to base, so this cast always succeeds.
		/// </summary>
		private new QueryDrillDownCollection Items => (QueryDrillDownCollection)base.Items;

		public QueryDrillDown this[string dimensionId] => Items[dimensionId];

		public QueryDrillDown this[Common.TypeUtils.ETimeInterval frequency] => Items[frequency];

		public QueryDrillDown this[Frequency frequency] => Items[frequency];

		public bool Contains(string dimensionId)
		{
			return Items.Contains(dimensionId);
		}

		public bool Contains(Common.TypeUtils.ETimeInterval frequency)
		{
			return Items.Contains(frequency);
		}

		public bool Contains(Frequency frequency)
		{
			return Items.Contains(frequency);
		}

		public new bool TryGetItem(string dimensionId, out QueryDrillDown value)
		{
			return Items.TryGetItem(dimensionId, out value);
		}

		public new bool TryGetItem(Common.TypeUtils.ETimeInterval frequency, out QueryDrillDown value)
		{
			return Items.TryGetItem(frequency, out value);
		}

		public new bool TryGetItem(Frequency frequency, out QueryDrillDown value)
		{
			return Items.TryGetItem(frequency, out value);
		}

		public new QueryDrillDown GetItemOrDefault(string dimensionId, QueryDrillDown @default = null)
		{
			return Items.GetItemOrDefault(dimensionId, @default);
		}

		public new QueryDrillDown GetItemOrDefault(Common.TypeUtils.ETimeInterval frequency, QueryDrillDown @default = null)
		{
			return Items.GetItemOrDefault(frequency, @default);
		}

		public new QueryDrillDown GetItemOrDefault(Frequency frequency, QueryDrillDown @default = null)
		{
			return Items.GetItemOrDefault(frequency, @default);
		}

		/// <summary>
		/// Creates a wrapper only when needed. Null gives the shared Empty, and an existing
		/// read-only collection is returned as is. A QueryDrillDownCollection is wrapped directly,
		/// while any other sequence, such as a List, is first copied into a new
		/// QueryDrillDownCollection.
		/// </summary>
		public static QueryDrillDownReadOnlyCollection Create(IEnumerable<QueryDrillDown> items)
		{
			if (items == null)
			{
				return Empty;
			}

			return items as QueryDrillDownReadOnlyCollection ?? new QueryDrillDownReadOnlyCollection(items as QueryDrillDownCollection ?? new QueryDrillDownCollection(items));
		}
	}
}
