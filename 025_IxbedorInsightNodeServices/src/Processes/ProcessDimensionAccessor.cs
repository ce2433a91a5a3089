/*
 * Reads one dimension's value from a row through a selector built from the field metadata and the
 * optimization context. It can also map that value through a translation table to get a display
 * value and a sort order. CreateCopyWithTranslations yields a new accessor that keeps the same
 * dimension and selector but uses the new table. CreateComparer hands the same selector and table
 * to a ProcessDimensionComparer, so sorting follows the translations this accessor holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixbedor.Insight.Node.Services.Optimizations;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Processes
{
	internal sealed class ProcessDimensionAccessor<TModel, T> : IProcessDimensionAccessor<TModel>
	{
		/// <summary>
		/// Starts with no translation table, so GetTranslation returns the raw value and comparers
		/// sort only by raw values.
		/// </summary>
		public ProcessDimensionAccessor(FieldModelMetadata dimension, OptimizationContext optimizations)
			: this(dimension, ObjectAccessor<TModel>.GetSelector<T>(dimension, optimizations), null)
		{
		}

		private ProcessDimensionAccessor(FieldModelMetadata dimension, Func<TModel, T> selector, ReadOnlyDictionary<T, object> translation = null)
		{
			if (selector == null)
				throw new ArgumentNullException("selector");

			Dimension = dimension;
			DimensionId = dimension.Metadata.Key;
			Selector = selector;
			Translation = translation;
		}

		public FieldModelMetadata Dimension { get; }
		public string DimensionId { get; }
		public Func<TModel, T> Selector { get; }
		private ReadOnlyDictionary<T, object> Translation { get; }

		public object GetValue(TModel row)
		{
			if (row == null)
				throw new ArgumentNullException("row");

			return Selector(row);
		}

		public object GetTranslation(TModel row)
		{
			if (row == null)
				throw new ArgumentNullException("row");

			T value = Selector(row);
			object translation;

			// A null value or a value missing from the table falls back to the raw value instead
			// of failing.
			if ((Translation != null) && (value != null) && Translation.TryGetValue(value, out translation))
				return translation;

			return value;
		}

		public IComparer<TModel> CreateComparer(SortOptions option)
		{
			return new ProcessDimensionComparer<TModel, T>(option, Selector, Translation);
		}

		public IProcessDimensionAccessor<TModel> CreateCopyWithTranslations(IReadOnlyDictionary<object, object> translation)
		{
			if (translation == null)
				throw new ArgumentNullException("translation");

			// Each key is cast to T, so a boxed key of another type, such as a long for an int
			// dimension, throws InvalidCastException.
			ReadOnlyDictionary<T, object> newTranslation = translation.Select(t => Pair.Create((T)t.Key, t.Value)).ToDictionary().AsReadOnly();
			return new ProcessDimensionAccessor<TModel, T>(Dimension, Selector, newTranslation);
		}
	}
}
