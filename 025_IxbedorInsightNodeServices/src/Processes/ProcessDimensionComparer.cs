/*
 * Compares two rows by one dimension. When a translation table is given, the translated values are
 * compared first, and the raw values only decide between rows whose translations are equal. The
 * final result is negated for descending order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Processes
{
	internal sealed class ProcessDimensionComparer<TModel, T> : IComparer<TModel>
	{
		public ProcessDimensionComparer(SortOptions option, Func<TModel, T> selector, ReadOnlyDictionary<T, object> translations = null)
		{
			if (selector == null)
				throw new ArgumentNullException("selector");

			Comparer = DimensionComparers.GetComparer<T>();
			TranslationComparer = DimensionComparers.GetComparer<object>();
			// Applied at the end, so an ascending result of -1 becomes 1 when descending.
			Order = option.IsDescending ? -1 : 1;
			GetValue = selector;
			// An empty table is different from no table: with an empty one, every translation
			// looks up as missing, but the translation pass still runs.
			ByTranslation = translations != null;
			Translations = translations ?? Sequence.EmptyReadOnlyDictionary<T, object>();
		}


		private IComparer<T> Comparer { get; }
		private IComparer<object> TranslationComparer { get; }
		private int Order { get; }
		private Func<TModel, T> GetValue { get; }
		private bool ByTranslation { get; }
		private ReadOnlyDictionary<T, object> Translations { get; }

		public int Compare(TModel x, TModel y)
		{
			var result = 0;

			T xValue = GetValue(x);
			T yValue = GetValue(y);

			if (ByTranslation)
			{
				object xTranslation = xValue == null ? null : Translations.GetValueOrDefault(xValue); // may be null if Optimization does not have translation
				object yTranslation = yValue == null ? null : Translations.GetValueOrDefault(yValue); // may be null if Optimization does not have translation
				result = TranslationComparer.Compare(xTranslation, yTranslation);
			}

			// For example, two raw codes that both translate to the same label tie on the
			// translation, so their raw values set the order.
			if (result == 0)
				result = Comparer.Compare(xValue, yValue);

			return Order * result;
		}
	}
}
