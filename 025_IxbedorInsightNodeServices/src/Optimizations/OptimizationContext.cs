/*
 * Builds, from model metadata, a map from dimension key to value transformation and answers
 * lookups against it. Create walks the metadata's dimensions once and picks for each field a type
 * cast, an index-table encoding or an ASCII encoding, keeping only fields that got one. Lookups
 * for other dimensions return null, or false from HasTransformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixbedor.Insight.Node.Model;
using Ixbedor.Insight.Node.Services.Optimizations.Transformations;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Optimizations
{
	internal sealed class OptimizationContext
	{
		private OptimizationContext(IReadOnlyDictionary<string, IValueTransformation> transformations)
		{
			if(transformations == null)
			{
				throw new ArgumentNullException("transformations");
			}
			Transformations = transformations;
		}

		private IReadOnlyDictionary<string, IValueTransformation> Transformations
		{
			get;
			set;
		}

		public static OptimizationContext Create(ModelMetadata metadata)
		{
			if(metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}

			var transformations = GetTransformations(metadata)
				.ToDictionary()
				.AsReadOnly();

			return new OptimizationContext(transformations);
		}

		public IValueTransformation GetTransformation(string dimensionId)
		{
			IValueTransformation transformation;
			return Transformations.TryGetValue(dimensionId, out transformation)
				? transformation
				: null;
		}

		/// <summary>
		/// The cast throws InvalidCastException if the stored transformation does not implement the
		/// requested input and output types; a missing key still returns null.
		/// </summary>
		public IValueTransformation<TInput, TOutput> GetTransformation<TInput, TOutput>(string dimensionId)
		{
			IValueTransformation transformation;
			return Transformations.TryGetValue(dimensionId, out transformation)
				? (IValueTransformation<TInput, TOutput>)transformation
				: null;
		}

		public bool HasTransformation(string dimensionId)
		{
			return Transformations.ContainsKey(dimensionId);
		}

		private static IEnumerable<KeyValuePair<string, IValueTransformation>> GetTransformations(ModelMetadata metadata)
		{
			if(metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}

			Func<FieldModelMetadata, IValueTransformation> transformation = field =>
			{
				var plan = field.Optimization ?? DimensionOptimizationPlan.Empty;
				var type = field.Metadata.Type;

				// A target dimension type wins over a dictionary size, so a plan that sets both
				// gets a type cast and no index table.
				if(plan.DimensionType.HasValue)
				{
					return TypeCastTransformations.Get(type.Kind, plan.DimensionType.Value, type.IsNullable);
				}
				if(plan.DictionarySize > 0)
				{
					// The index width follows the dictionary size: 200 distinct values use byte
					// indexes, 1000 use UInt16 and 70000 use Int32.
					var tuple = plan.DictionarySize <= 256
						? typeof(ByteIndexTableTransformation<>)
						: plan.DictionarySize <= 65536
							? typeof(UInt16IndexTableTransformation<>)
							: typeof(Int32IndexTableTransformation<>);
					var clrType = field.Metadata.Type.GetRuntimeType();
					// String and text fields get a new StringIndexTable. Other types get a
					// ListIndexTable of the field's runtime type, built by reflection with the
					// dictionary size as capacity and a null comparer.
					var indexSource = field.Metadata.Type.IsStringOrText()
						? new StringIndexTable() ?? null
						: Activator.CreateInstance(typeof(ListIndexTable<>).MakeGenericType(clrType), plan.DictionarySize, null);
					// The constructor receives the index table, the plan key and the field key in
					// this order, which matches the index-table transformation constructors.
					return (IValueTransformation)Activator.CreateInstance(
						tuple.MakeGenericType(clrType),
						indexSource,
						metadata.ObjectPlanKey,
						field.Metadata.Key);
				}
				// Without a dictionary, a string field is ASCII-encoded only when the plan marks
				// it as ASCII; otherwise it gets no transformation.
				if(type.IsStringOrText())
				{
					return plan.IsAsciiString ? StringToAsciiStringTransformation.Instance : null;
				}
				return null;
			};

			// Fields whose transformation is null are dropped, so they never appear as keys in the
			// map.
			return metadata.Dimensions
				.Select(item => new { item, value = transformation(item) })
				.Where(b => b.value != null)
				.Select(b => Pair.Create(b.item.Metadata.Key, b.value));
		}
	}
}
