using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	/// <summary> Provides methods for manipulations with aggregations and aggregation metadata items. </summary>
	public static class AggregationFactory
	{
		/// <summary> Weighted types contains correspondence between operand type and weight type. </summary>
		private static readonly IReadOnlyDictionary<Tuple<MetadataType, MetadataType>, Tuple<Type, Type>> WeightedTypes =
			new Dictionary<Tuple<MetadataType, MetadataType>, Tuple<Type, Type>>(20)
			{
				{Tuple.Create(MetadataType.Int, default(MetadataType)), Tuple.Create(typeof(AverageInt32Aggregation<>), default(Type))},
				{Tuple.Create(MetadataType.NullableInt, default(MetadataType)), Tuple.Create(typeof(AverageNullableInt32Aggregation<>), default(Type))},
				{Tuple.Create(MetadataType.Float, default(MetadataType)), Tuple.Create(typeof(AverageDoubleAggregation<>), default(Type))},
				{Tuple.Create(MetadataType.NullableFloat, default(MetadataType)), Tuple.Create(typeof(AverageNullableDoubleAggregation<>), default(Type))},

				{Tuple.Create(MetadataType.Int, MetadataType.Int), Tuple.Create(typeof(AverageInt32ByInt32Aggregation<>), typeof(AverageAggregatedWeightInt32ByInt32Aggregation<>))},
				{Tuple.Create(MetadataType.NullableInt, MetadataType.Int), Tuple.Create(typeof(AverageNullableInt32ByInt32Aggregation<>), typeof(AverageAggregatedWeightNullableInt32ByInt32Aggregation<>))},
				{Tuple.Create(MetadataType.Float, MetadataType.Int), Tuple.Create(typeof(AverageDoubleByInt32Aggregation<>), typeof(AverageAggregatedWeightDoubleByInt32Aggregation<>))},
				{Tuple.Create(MetadataType.NullableFloat, MetadataType.Int), Tuple.Create(typeof(AverageNullableDoubleByInt32Aggregation<>), typeof(AverageAggregatedWeightNullableDoubleByInt32Aggregation<>))},

				{Tuple.Create(MetadataType.Int, MetadataType.NullableInt), Tuple.Create(typeof(AverageInt32ByNullableInt32Aggregation<>), typeof(AverageAggregatedWeightInt32ByNullableInt32Aggregation<>))},
				{Tuple.Create(MetadataType.NullableInt, MetadataType.NullableInt), Tuple.Create(typeof(AverageNullableInt32ByNullableInt32Aggregation<>), typeof(AverageAggregatedWeightNullableInt32ByNullableInt32Aggregation<>))},
				{Tuple.Create(MetadataType.Float, MetadataType.NullableInt), Tuple.Create(typeof(AverageDoubleByNullableInt32Aggregation<>), typeof(AverageAggregatedWeightDoubleByNullableInt32Aggregation<>))},
				{Tuple.Create(MetadataType.NullableFloat, MetadataType.NullableInt), Tuple.Create(typeof(AverageNullableDoubleByNullableInt32Aggregation<>), typeof(AverageAggregatedWeightNullableDoubleByNullableInt32Aggregation<>))},

				{Tuple.Create(MetadataType.Int, MetadataType.Float), Tuple.Create(typeof(AverageInt32ByDoubleAggregation<>), typeof(AverageAggregatedWeightInt32ByDoubleAggregation<>))},
				{Tuple.Create(MetadataType.NullableInt, MetadataType.Float), Tuple.Create(typeof(AverageNullableInt32ByDoubleAggregation<>), typeof(AverageAggregatedWeightNullableInt32ByDoubleAggregation<>))},
				{Tuple.Create(MetadataType.Float, MetadataType.Float), Tuple.Create(typeof(AverageDoubleByDoubleAggregation<>), typeof(AverageAggregatedWeightDoubleByDoubleAggregation<>))},
				{Tuple.Create(MetadataType.NullableFloat, MetadataType.Float), Tuple.Create(typeof(AverageNullableDoubleByDoubleAggregation<>), typeof(AverageAggregatedWeightNullableDoubleByDoubleAggregation<>))},

				{Tuple.Create(MetadataType.Int, MetadataType.NullableFloat), Tuple.Create(typeof(AverageInt32ByNullableDoubleAggregation<>), typeof(AverageAggregatedWeightInt32ByNullableDoubleAggregation<>))},
				{Tuple.Create(MetadataType.NullableInt, MetadataType.NullableFloat), Tuple.Create(typeof(AverageNullableInt32ByNullableDoubleAggregation<>), typeof(AverageAggregatedWeightNullableInt32ByNullableDoubleAggregation<>))},
				{Tuple.Create(MetadataType.Float, MetadataType.NullableFloat), Tuple.Create(typeof(AverageDoubleByNullableDoubleAggregation<>), typeof(AverageAggregatedWeightDoubleByNullableDoubleAggregation<>))},
				{Tuple.Create(MetadataType.NullableFloat, MetadataType.NullableFloat), Tuple.Create(typeof(AverageNullableDoubleByNullableDoubleAggregation<>), typeof(AverageAggregatedWeightNullableDoubleByNullableDoubleAggregation<>))}
			};

		/// <summary> Returns the Type instance for CountAllAggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. If is null, default type will be returned. </param>
		/// <returns> Type instance of CountAllAggregation. </returns>
		private static Type GetCountAllAggregationType<TModel>(AggregationKey key)
		{
			// The key is not read, so a null key is accepted for CountAll.
			return typeof(CountAllAggregation<TModel>);
		}

		/// <summary> Returns the Type instance for ConstAggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. If <see cref="AggregationKey.ConstantValue"/> is null, default type will be returned. </param>
		/// <returns> Type instance of ConstAggregation or ConstAggregation[type]. </returns>
		private static Type GetConstAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			// A null constant falls back to object. Expression.Constant(null) in
			// GetAggregationCtorArgs also has type object, so the constructor lookup still finds a
			// ConstAggregation<TModel, object> constructor that takes object.
			var valueType = key.ConstantValue != null ? key.ConstantValue.GetType() : typeof(object);

			return typeof(ConstAggregation<,>).MakeGenericType(typeof(TModel), valueType);
		}

		/// <summary> Returns the Type instance for Average aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. If <see cref="AggregationKey.Field"/> is null, default type will be returned. </param>
		/// <returns> Type instance of AverageAggregation or AverageAggregation[type] or AverageAggregation[type, weight]. </returns>
		private static Type GetAverageAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));


			// Unweighted averages look up the pair (value type, null), because the unweighted
			// entries are keyed with default(MetadataType). A field of an unlisted type, or a
			// Bool, Date or other value type, misses the table and throws below.
			var valueWeightTypePair = Tuple.Create(key.Value.Type, key.Field != null ? key.Field.Type : null);
			Tuple<Type, Type> types;
			if (!WeightedTypes.TryGetValue(valueWeightTypePair, out types))
			{
				throw new InvalidOperationException(
					$"Can not create an Aggregation for value {valueWeightTypePair.Item1} and weight {valueWeightTypePair.Item2}.");
			}

			// Unweighted entries store null as the aggregated-weight type. A key that asks for an
			// aggregated weight without a weight field therefore ends here instead of failing
			// inside MakeGenericType.
			if (key.IsWeightAggregated && types.Item2 == default(Type))
			{
				throw new ArgumentException($"Aggregated weight type is not defined for key {key}");
			}

			// Each entry holds the plain weighted type first and the aggregated-weight variant
			// second. Both are open generics over TModel only.
			var type = key.IsWeightAggregated ? types.Item2 : types.Item1;
			return type.MakeGenericType(typeof(TModel));
		}

		/// <summary> Returns the Type instance for First aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of FirstAggregation[type]. </returns>
		private static Type GetFirstAggregationType<TModel>(AggregationKey key)
		{
			return GetFirstLastAggregationType<TModel>(key, nameof(GetFirstAggregationTypeCore));
		}

		/// <summary> Returns the Type instance for Last aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of LastAggregation[type]. </returns>
		private static Type GetLastAggregationType<TModel>(AggregationKey key)
		{
			return GetFirstLastAggregationType<TModel>(key, nameof(GetLastAggregationTypeCore));
		}

		/// <summary> Returns the Type instance for First or Last aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of FirstAggregation|LastAggregation[type]. </returns>
		private static Type GetFirstLastAggregationType<TModel>(AggregationKey key, string methodName)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));
			if (key.Field == null)
				throw new InvalidOperationException($"No order field was set for {key.AggregationKind} aggregation.");

			var valueType = key.Value.Type.GetRuntimeType();
			var factoryType = typeof(AggregationFactory);
			// The Core methods are found by name through reflection, so they must stay private
			// static. The callers pass nameof so that a rename still compiles to the right name.
			var methodInfo = factoryType.GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic);
			if (methodInfo == null)
			{
				throw new InvalidOperationException($"Method \"{methodName}\" not found in {nameof(AggregationFactory)}.");
			}

			// The value's MetadataType is mapped to a CLR type at run time, because TValue cannot
			// be known statically. For example, a nullable Int value would close the Core method
			// as <TModel, int?> if GetRuntimeType maps it that way.
			var genericMethod = methodInfo.MakeGenericMethod(typeof(TModel), valueType);

			// The only argument is the order field's MetadataType, which picks the First/Last type
			// by the kind and nullability of the ordering column.
			return (Type)genericMethod.Invoke(null, new object[] {key.Field.Type});
		}

		/// <summary> Returns the First Aggregation type based on the order type.  </summary>
		/// <typeparam name="TValue"> Type of value which aggregated by First method. </typeparam>
		/// <typeparam name="TModel"> Type of source objects which used in First method. </typeparam>
		/// <param name="orderByType"> Type of order field. </param>
		/// <returns> The type of Aggregation. </returns>
		private static Type GetFirstAggregationTypeCore<TModel, TValue>(MetadataType orderByType)
		{
			// MetadataType is a reference type here, and the caller has already checked key.Field,
			// so this guards only direct calls.
			if (orderByType == null)
			{
				throw new ArgumentNullException(nameof(orderByType));
			}

			switch (orderByType.Kind)
			{
				case ETypeKind.Float:
					if (orderByType.IsNullable)
						return typeof(FirstByNullableDoubleAggregation<TModel, TValue>);

					return typeof(FirstByDoubleAggregation<TModel, TValue>);

				case ETypeKind.Int:
					if (orderByType.IsNullable)
						return typeof(FirstByNullableInt32Aggregation<TModel, TValue>);

					return typeof(FirstByInt32Aggregation<TModel, TValue>);

				case ETypeKind.Bool:
					if (orderByType.IsNullable)
						return typeof(FirstByNullableBooleanAggregation<TModel, TValue>);

					return typeof(FirstByBooleanAggregation<TModel, TValue>);

				// String and Text share one type with no nullable variant, because a null string
				// is already a valid value.
				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(FirstByStringAggregation<TModel, TValue>);

				case ETypeKind.DateTime:
					if (orderByType.IsNullable)
						return typeof(FirstByNullableDateTimeAggregation<TModel, TValue>);

					return typeof(FirstByDateTimeAggregation<TModel, TValue>);

				case ETypeKind.Guid:
					if (orderByType.IsNullable)
						return typeof(FirstByNullableGuidAggregation<TModel, TValue>);

					return typeof(FirstByGuidAggregation<TModel, TValue>);

				default:
					throw new ArgumentOutOfRangeException(nameof(orderByType), orderByType, "Kind of MetadataType is not supported.");
			}
		}
		/// <summary> Returns the Last Aggregation type based on the order type.  </summary>
		/// <typeparam name="TValue"> Type of value which aggregated by Last method. </typeparam>
		/// <typeparam name="TModel"> Type of source objects which used in Last method. </typeparam>
		/// <param name="orderByType"> Type of order field. </param>
		/// <returns> The type of Aggregation. </returns>
		private static Type GetLastAggregationTypeCore<TModel, TValue>(MetadataType orderByType)
		{
			if (orderByType == null)
			{
				throw new ArgumentNullException(nameof(orderByType));
			}

			switch (orderByType.Kind)
			{
				case ETypeKind.Float:
					if (orderByType.IsNullable)
						return typeof(LastByNullableDoubleAggregation<TModel, TValue>);

					return typeof(LastByDoubleAggregation<TModel, TValue>);

				case ETypeKind.Int:
					if (orderByType.IsNullable)
						return typeof(LastByNullableInt32Aggregation<TModel, TValue>);

					return typeof(LastByInt32Aggregation<TModel, TValue>);

				case ETypeKind.Bool:
					if (orderByType.IsNullable)
						return typeof(LastByNullableBooleanAggregation<TModel, TValue>);

					return typeof(LastByBooleanAggregation<TModel, TValue>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(LastByStringAggregation<TModel, TValue>);

				case ETypeKind.DateTime:
					if (orderByType.IsNullable)
						return typeof(LastByNullableDateTimeAggregation<TModel, TValue>);

					return typeof(LastByDateTimeAggregation<TModel, TValue>);

				case ETypeKind.Guid:
					if (orderByType.IsNullable)
						return typeof(LastByNullableGuidAggregation<TModel, TValue>);

					return typeof(LastByGuidAggregation<TModel, TValue>);

				default:
					throw new ArgumentOutOfRangeException(nameof(orderByType), orderByType, "Kind of MetadataType is not supported.");
			}
		}

		/// <summary> Returns the Type instance based on the object that implements <see cref="IAggregation" />. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of object that implements <see cref="IAggregation" />. </returns>
		private static Type GetAggregationType<TModel>(AggregationKey key)
		{
			// Each kind has its own type selector. Adding a kind here also requires a case in
			// GetAggregationCtorArgs, or building the aggregation fails there.
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			switch (key.AggregationKind)
			{
				case AggregationKind.Count:
					return GetCountAggregationType<TModel>(key);

				case AggregationKind.CountAll:
					return GetCountAllAggregationType<TModel>(key);

				case AggregationKind.CountDistinct:
					return GetCountDistinctAggregationType<TModel>(key);

				case AggregationKind.First:
					return GetFirstAggregationType<TModel>(key);

				case AggregationKind.Last:
					return GetLastAggregationType<TModel>(key);

				case AggregationKind.Const:
					return GetConstAggregationType<TModel>(key);

				case AggregationKind.Range:
					return GetRangeAggregationType<TModel>(key);

				case AggregationKind.Min:
					return GetMinAggregationType<TModel>(key);

				case AggregationKind.Max:
					return GetMaxAggregationType<TModel>(key);

				case AggregationKind.Percentile:
					return GetPercentileAggregationType<TModel>(key);

				case AggregationKind.Sum:
					return GetSumAggregationType<TModel>(key);

				case AggregationKind.Spread:
					return GetSpreadAggregationType<TModel>(key);

				case AggregationKind.Average:
					return GetAverageAggregationType<TModel>(key);

				case AggregationKind.StdDev:
					return GetStdDevAggregationType<TModel>(key);

				case AggregationKind.Median:
					return GetMedianAggregationType<TModel>(key);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Count aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of CountAggregation or CountAggregation[type]. </returns>
		private static Type GetCountAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(CountNullableInt32Aggregation<TModel>);

					// For non-nullable value kinds the Count type takes no selector, matching the
					// null argument list from GetAggregationCtorArgs.
					return typeof(CountInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(CountNullableDoubleAggregation<TModel>);

					return typeof(CountDoubleAggregation<TModel>);

				case ETypeKind.Bool:
					if (type.IsNullable)
						return typeof(CountNullableBooleanAggregation<TModel>);

					return typeof(CountBooleanAggregation<TModel>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(CountStringAggregation<TModel>);

				case ETypeKind.DateTime:
					if (type.IsNullable)
						return typeof(CountNullableDateTimeAggregation<TModel>);

					return typeof(CountDateTimeAggregation<TModel>);

				case ETypeKind.Guid:
					if (type.IsNullable)
						return typeof(CountNullableGuidAggregation<TModel>);

					return typeof(CountGuidAggregation<TModel>);

				// Only Count supports ByteArray. Every other selector rejects it in its default
				// case.
				case ETypeKind.Binary:
					return typeof(CountByteArrayAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for CountDistinct aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of CountDistinctAggregation or CountDistinctAggregation[type]. </returns>
		private static Type GetCountDistinctAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(CountDistinctNullableInt32Aggregation<TModel>);

					return typeof(CountDistinctInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(CountDistinctNullableDoubleAggregation<TModel>);

					return typeof(CountDistinctDoubleAggregation<TModel>);

				case ETypeKind.Bool:
					if (type.IsNullable)
						return typeof(CountDistinctNullableBooleanAggregation<TModel>);

					return typeof(CountDistinctBooleanAggregation<TModel>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(CountDistinctStringAggregation<TModel>);

				case ETypeKind.DateTime:
					if (type.IsNullable)
						return typeof(CountDistinctNullableDateTimeAggregation<TModel>);

					return typeof(CountDistinctDateTimeAggregation<TModel>);

				case ETypeKind.Guid:
					if (type.IsNullable)
						return typeof(CountDistinctNullableGuidAggregation<TModel>);

					return typeof(CountDistinctGuidAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Range aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of RangeAggregation or RangeAggregation[type]. </returns>
		private static Type GetRangeAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(RangeNullableInt32Aggregation<TModel>);

					return typeof(RangeInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(RangeNullableDoubleAggregation<TModel>);

					return typeof(RangeDoubleAggregation<TModel>);

				case ETypeKind.Bool:
					if (type.IsNullable)
						return typeof(RangeNullableBooleanAggregation<TModel>);

					return typeof(RangeBooleanAggregation<TModel>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(RangeStringAggregation<TModel>);

				case ETypeKind.DateTime:
					if (type.IsNullable)
						return typeof(RangeNullableDateTimeAggregation<TModel>);

					return typeof(RangeDateTimeAggregation<TModel>);

				case ETypeKind.Guid:
					if (type.IsNullable)
						return typeof(RangeNullableGuidAggregation<TModel>);

					return typeof(RangeGuidAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Min aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of MinAggregation or MinAggregation[type]. </returns>
		private static Type GetMinAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(MinNullableInt32Aggregation<TModel>);

					return typeof(MinInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(MinNullableDoubleAggregation<TModel>);

					return typeof(MinDoubleAggregation<TModel>);

				case ETypeKind.Bool:
					if (type.IsNullable)
						return typeof(MinNullableBooleanAggregation<TModel>);

					return typeof(MinBooleanAggregation<TModel>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(MinStringAggregation<TModel>);

				case ETypeKind.DateTime:
					if (type.IsNullable)
						return typeof(MinNullableDateTimeAggregation<TModel>);

					return typeof(MinDateTimeAggregation<TModel>);

				case ETypeKind.Guid:
					if (type.IsNullable)
						return typeof(MinNullableGuidAggregation<TModel>);

					return typeof(MinGuidAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Max aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of MaxAggregation or MaxAggregation[type]. </returns>
		private static Type GetMaxAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(MaxNullableInt32Aggregation<TModel>);

					return typeof(MaxInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(MaxNullableDoubleAggregation<TModel>);

					return typeof(MaxDoubleAggregation<TModel>);

				case ETypeKind.Bool:
					if (type.IsNullable)
						return typeof(MaxNullableBooleanAggregation<TModel>);

					return typeof(MaxBooleanAggregation<TModel>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(MaxStringAggregation<TModel>);

				case ETypeKind.DateTime:
					if (type.IsNullable)
						return typeof(MaxNullableDateTimeAggregation<TModel>);

					return typeof(MaxDateTimeAggregation<TModel>);

				case ETypeKind.Guid:
					if (type.IsNullable)
						return typeof(MaxNullableGuidAggregation<TModel>);

					return typeof(MaxGuidAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Percentile aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of PercentileAggregation or PercentileAggregation[type]. </returns>
		private static Type GetPercentileAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(PercentileNullableInt32Aggregation<TModel>);

					return typeof(PercentileInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(PercentileNullableDoubleAggregation<TModel>);

					return typeof(PercentileDoubleAggregation<TModel>);

				case ETypeKind.Bool:
					if (type.IsNullable)
						return typeof(PercentileNullableBooleanAggregation<TModel>);

					return typeof(PercentileBooleanAggregation<TModel>);

				case ETypeKind.String:
				case ETypeKind.Text:
					return typeof(PercentileStringAggregation<TModel>);

				case ETypeKind.DateTime:
					if (type.IsNullable)
						return typeof(PercentileNullableDateTimeAggregation<TModel>);

					return typeof(PercentileDateTimeAggregation<TModel>);

				case ETypeKind.Guid:
					if (type.IsNullable)
						return typeof(PercentileNullableGuidAggregation<TModel>);

					return typeof(PercentileGuidAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Sum aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of SumAggregation or SumAggregation[type]. </returns>
		private static Type GetSumAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			// Sum, Spread, StdDev and Median accept only Int and Float values, nullable or not.
			// Other kinds throw.
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(SumNullableInt32Aggregation<TModel>);

					return typeof(SumInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(SumNullableDoubleAggregation<TModel>);

					return typeof(SumDoubleAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Spread aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of SpreadAggregation or SpreadAggregation[type]. </returns>
		private static Type GetSpreadAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(SpreadNullableInt32Aggregation<TModel>);

					return typeof(SpreadInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(SpreadNullableDoubleAggregation<TModel>);

					return typeof(SpreadDoubleAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for StdDev aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of StdDevAggregation or StdDevAggregation[type]. </returns>
		private static Type GetStdDevAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(StdDevNullableInt32Aggregation<TModel>);

					return typeof(StdDevInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(StdDevNullableDoubleAggregation<TModel>);

					return typeof(StdDevDoubleAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Returns the Type instance for Median aggregation collection. </summary>
		/// <param name="key"> The data queryAggregation key. </param>
		/// <returns> Type instance of MedianAggregation or MedianAggregation[type]. </returns>
		private static Type GetMedianAggregationType<TModel>(AggregationKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (key.Value == null)
				throw new ArgumentException("key.Value == null", nameof(key));

			var type = key.Value.Type;
			switch (type.Kind)
			{
				case ETypeKind.Int:
					if (type.IsNullable)
						return typeof(MedianNullableInt32Aggregation<TModel>);

					return typeof(MedianInt32Aggregation<TModel>);

				case ETypeKind.Float:
					if (type.IsNullable)
						return typeof(MedianNullableDoubleAggregation<TModel>);

					return typeof(MedianDoubleAggregation<TModel>);

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Gets the queryAggregation instance by the key. </summary>
		/// <param name="key"> The queryAggregation key. </param>
		/// <param name="selector"> The selector of lambda expression of the queryAggregation. </param>
		/// <returns> An instance of <see cref="IAggregation"/>. </returns>
		public static IAggregation<TModel> GetAggregation<TModel>(this AggregationKey key,
			Func<DimensionMetadata, LambdaExpression> selector)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			var type = GetAggregationType<TModel>(key);
			var args = GetAggregationCtorArgs(key, selector);
			var aggregation = CreateAggregation<TModel>(type, args);
			// A key without a by-time kind yields the plain aggregation. Otherwise the plain
			// aggregation becomes the inner part of a by-time wrapper.
			if (key.ByTimeAggregationKind == null)
			{
				return aggregation;
			}

			var result = GetByTimeAggregation(key, aggregation, selector);

			return result;
		}

		private static IAggregation<TModel> GetByTimeAggregation<TModel>(AggregationKey key,
			IAggregation<TModel> aggregation, Func<DimensionMetadata, LambdaExpression> selector)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			// This picks the IAggregation<,> interface whose second argument is the concrete inner
			// result type rather than the general IAggregationResult. Single throws if the built
			// aggregation implements none or more than one such interface.
			var inType = aggregation
				.GetType()
				.GetInterfaces()
				.Where(iface => iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IAggregation<,>))
				.Select(iface => new {iface, args = iface.GetGenericArguments()})
				.Select(a => new {a, second = a.args.ElementAt(1)})
				.Where(a => a.second != typeof(IAggregationResult))
				.Select(a => a.second)
				.Single();

			var collectionConstant = Expression.Constant(aggregation);
			// First/Last by time needs key.Time to select the timestamp. Any other by-time kind
			// apart from Average is rejected at the end of this method.
			if (key.ByTimeAggregationKind == AggregationKind.First ||
				key.ByTimeAggregationKind == AggregationKind.Last)
			{
				// This is the single type argument of the IAggregationResult<> interface that the
				// inner result type implements. It becomes the value type of the by-time
				// First/Last wrapper.
				var resultInterfaceType = inType
					.GetInterfaces()
					.Where(iface => iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IAggregationResult<>))
					.Select(iface => new {iface, args = iface.GetGenericArguments()})
					.Select(a => new {a, arg = a.args.Single()})
					.Select(x => x.a.args.Single())
					.Single();

				var aggregationType =
					typeof(ByTimeFirstLastAggregation<,,>).MakeGenericType(typeof(TModel), inType, resultInterfaceType);
				// The constructor arguments are, in order: the inner aggregation as a constant,
				// the selector lambda for the time dimension, and true for First or false for
				// Last. The wrapper must expose a constructor with exactly these expression types.
				var instance = CreateAggregation<TModel>(aggregationType, collectionConstant,
					selector.Invoke(key.Time), Expression.Constant(key.ByTimeAggregationKind == AggregationKind.First));

				return instance;
			}

			if (key.ByTimeAggregationKind == AggregationKind.Average)
			{
				// An Average already averages over time, so wrapping it would average twice. In
				// that case the inner aggregation is returned as is.
				if (key.AggregationKind != AggregationKind.Average)
				{
					var type = typeof(ByTimeAverageAggregation<,>).MakeGenericType(typeof(TModel), inType);
					var instance = CreateAggregation<TModel>(type, collectionConstant);

					return instance;
				}

				return aggregation;
			}

			throw new InvalidOperationException($"Unsupported by time aggregation: {key.ByTimeAggregationKind}.");
		}

		/// <summary> Returns the new instance of IAggregation{TModel}. </summary>
		/// <typeparam name="TModel"> Type of operand object. </typeparam>
		/// <param name="type"> Type of result instance. </param>
		/// <param name="args"> Arguments of result instance constructor. </param>
		/// <returns> Instance of IAggregation{TModel} subtype. </returns>
		private static IAggregation<TModel> CreateAggregation<TModel>(Type type, params Expression[] args)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// A null argument array, as returned for non-nullable Count, means a parameterless
			// constructor.
			var argExpressions = args ?? Array.Empty<Expression>();
			var argTypes = Array.ConvertAll(argExpressions, item => item.Type);
			// GetConstructor needs an exact match on each expression's static Type. A selector
			// lambda typed differently from the constructor parameter, for example Func rather
			// than Expression<Func>, finds nothing and throws below.
			var constructor = type.GetConstructor(argTypes);
			if (constructor == null)
			{
				throw new InvalidOperationException(
					$"Constructor for aggregation \"{type}\" with argument types [{string.Join<Type>(", ", argTypes)}] does not found.");
			}

			var ctorExpression = Expression.New(constructor, argExpressions);
			var lambdaExpression = Expression.Lambda<Func<IAggregation<TModel>>>(ctorExpression);
			// The constructor expression is compiled on every call, so each call creates a new
			// delegate as well as a new instance.
			var instance = lambdaExpression.Compile().Invoke();

			return instance;
		}

		/// <summary>
		/// Contains empty array of <see cref="Expression"/> for reduce memory traffic. 
		/// </summary>
		private static readonly Expression[] EmptyExpressions = new Expression[0];

		/// <summary>
		/// Returns <see cref="Expression"/> array for aggregation ctor (first arguments).
		/// </summary>
		/// <param name="key"> Contains constructor parameters. </param>
		/// <param name="selector"> Function return expression by metadata. </param>
		/// <returns> Array of expressions. </returns>
		private static Expression[] GetAggregationCtorArgs(AggregationKey key,
			Func<DimensionMetadata, LambdaExpression> selector)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			// CountAll is the only kind that needs neither a value nor a selector. Every other
			// kind dereferences key.Value and calls selector below.
			if (key.Value == null && key.AggregationKind != AggregationKind.CountAll)
			{
				throw new ArgumentException($"Value is not specified for aggregation {key}.", nameof(key));
			}
			// The selector turns a field's metadata into the lambda that reads that field from the
			// model.
			if (selector == null && key.AggregationKind != AggregationKind.CountAll)
			{
				var message = $"<null> does not allowed for aggregation {key.AggregationKind}.";
				throw new ArgumentNullException(nameof(selector), message);
			}

			switch (key.AggregationKind)
			{
				case AggregationKind.Count:
					// Non-nullable value types other than string, text and byte array return null
					// here. CreateAggregation turns null into an empty argument list, so these
					// Count types are built through their parameterless constructor and never read
					// the value.
					if (!key.Value.Type.IsNullable && !key.Value.Type.IsStringOrText() &&
						key.Value.Type.Kind != ETypeKind.Binary)
						return null;

					return new[] {selector(key.Value)};

				case AggregationKind.CountAll:
					return EmptyExpressions;

				case AggregationKind.CountDistinct:
				case AggregationKind.Range:
				case AggregationKind.Min:
				case AggregationKind.Max:
				case AggregationKind.Sum:
				case AggregationKind.Spread:
				case AggregationKind.StdDev:
				case AggregationKind.Median:
					return new[] {selector(key.Value)};

				case AggregationKind.First:
				case AggregationKind.Last:
					// First and Last need both the value selector and the order-field selector, in
					// that order, to match the constructor.
					if (key.Field != null)
					{
						return new[] {selector(key.Value), selector(key.Field)};
					}
					throw new ArgumentException($"Field is empty: {key}.", nameof(key));

				case AggregationKind.Const:
					// Expression.Constant(object) takes its Type from the runtime type of the
					// value, or object when the value is null. This matches the second generic
					// argument chosen in GetConstAggregationType, so the constructor lookup by
					// exact argument types succeeds.
					return new ConstantExpression[] {Expression.Constant(key.ConstantValue)};

				case AggregationKind.Percentile:
					// The percentile rank is passed as a constant of its declared property type,
					// which the Percentile constructor must accept as its second parameter.
					return new Expression[] {selector(key.Value), Expression.Constant(key.PercentileRank)};
					
				case AggregationKind.Average:
					// Without a weight field only the value selector is passed. This matches the
					// unweighted entries of WeightedTypes.
					if (key.Field == null)
					{
						return new[] {selector(key.Value)};
					}

					return new[] {selector(key.Value), selector(key.Field)};

				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, string.Empty);
			}
		}

		/// <summary> Gets the instance of <see cref="AggregationKey"/> which describes the specified series. </summary>
		/// <param name="series"> The <see cref="QuerySeries"/> which queryAggregation instance must
		/// be produced. </param>
		/// <param name="metadata"> The metadata of the series source. </param>
		/// <returns> An instance of <see cref="AggregationKey"/> which describes how the <paramref name="series"/>
		/// must be computed. </returns>
		public static AggregationKey GetAggregationKey(this QuerySeries series, ObjectMetadata metadata)
		{
			if (series == null)
			{
				throw new ArgumentNullException(nameof(series));
			}

			if (metadata == null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}


			switch (metadata.ObjectId.ObjectType)
			{
				case ObjectType.Record:
					return GetAggregationKey(series, (RecordObjectMetadata) metadata);

				case ObjectType.Metric:
					return GetAggregationKey((MetricObjectMetadata) metadata);

				case ObjectType.MetricPool:
					// The field is matched by the series source name. Single throws if no field,
					// or more than one, has that name.
					var field = metadata.Fields.Single(item => item.Name == series.Source.ObjectId.Name);

					return GetAggregationKey(((MetricPoolObjectMetadata) metadata).Metrics[field]);

				default:
					throw new ArgumentException($"Unsupported object: {metadata.ObjectId}.", nameof(metadata));
			}
		}

		private static AggregationKey GetAggregationKey(QuerySeries series, RecordObjectMetadata metadata)
		{
			if (series == null)
				throw new ArgumentNullException(nameof(series));
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));

			var rollUpMethod = series.RollUpMethod;
			if (rollUpMethod == null)
				throw new ArgumentException("RollUpMethod == null", nameof(series));
			// A count-all series is recognised before the roll-up type is converted. It therefore
			// needs no source field or referenced field.
			if (series.IsRecordCountAllSeries())
				return AggregationKey.CountAll();

			var kind = rollUpMethod.RollUpType.ToAggregationKind();
			// A series without a source name produces a key with a null value. Every kind except
			// CountAll then rejects it when the aggregation is built.
			var forItem = series.Source.HasName ? metadata.Fields[series.Source.Name] : null;
			// An empty referenced field is treated as no order or weight field.
			var orderByItem = !string.IsNullOrEmpty(rollUpMethod.ReferencedField)
				? metadata.Fields[rollUpMethod.ReferencedField]
				: null;

			return new AggregationKey(kind, forItem, orderByItem, rollUpMethod.DisplayText);
		}

		private static AggregationKey GetAggregationKey(MetricObjectMetadata metadata)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));

			switch (metadata.Aggregation)
			{
				case AggregationKind.Count:
					// A virtual metric counts its source rows. A stored metric already holds
					// counts, so its values are summed together with the by-time settings.
					return metadata.IsVirtual
						? AggregationKey.Count(metadata.Value)
						: AggregationKey.Sum(metadata.Value, metadata.ByTimeAggregation, metadata.Time);

				case AggregationKind.CountAll:
					// CountAll follows the same rule as Count: a count for virtual metrics, a sum
					// of the stored values otherwise.
					return metadata.IsVirtual
						? AggregationKey.CountAll()
						: AggregationKey.Sum(metadata.Value, metadata.ByTimeAggregation, metadata.Time);

				case AggregationKind.CountDistinct:
					return AggregationKey.CountDistinct(metadata.Value);

				case AggregationKind.First:
					return AggregationKey.First(metadata.Value, metadata.Time);

				case AggregationKind.Last:
					return AggregationKey.Last(metadata.Value, metadata.Time);

				case AggregationKind.Range:
					return AggregationKey.Range(metadata.Value);

				case AggregationKind.Min:
					// Min is built with metadata.Time, like Max, so the key it produces
					// carries the time field.
					return AggregationKey.Min(metadata.Value, metadata.ByTimeAggregation, metadata.Time);

				case AggregationKind.Max:
					return AggregationKey.Max(metadata.Value, metadata.ByTimeAggregation, metadata.Time);

				case AggregationKind.Sum:
					return AggregationKey.Sum(metadata.Value, metadata.ByTimeAggregation, metadata.Time);

				case AggregationKind.Spread:
					return AggregationKey.Spread(metadata.Value);

				case AggregationKind.Average:
					return AggregationKey.Average(metadata.Value, metadata.Weight, metadata.ByTimeAggregation,
						metadata.Time);

				case AggregationKind.StdDev:
					return AggregationKey.StdDev(metadata.Value);

				case AggregationKind.Median:
					return AggregationKey.Median(metadata.Value);

				default:
					// A null aggregation kind also reaches the default branch and gets its own
					// message, because interpolating null would leave the message empty.
					if (metadata.Aggregation == null)
						throw new InvalidOperationException("Unsupported aggregation: <null>.");

					throw new InvalidOperationException($"Unsupported aggregation: {metadata.Aggregation}.");
			}
		}
	}
}
