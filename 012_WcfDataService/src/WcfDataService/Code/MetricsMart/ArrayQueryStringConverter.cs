using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// Represents the converter of query string parameters into array objects and back.
    /// </summary>
	internal sealed class ArrayQueryStringConverter : WrapperQueryStringConverter
	{
		/// <summary>
		/// Items are joined with a comma on output and split on the same comma on input, so item
		/// text containing a comma does not round-trip.
		/// </summary>
		private const string ItemSeparator = ",";
		private static readonly string[] ItemsSeparator = new[] {","};
		private static readonly ConcurrentDictionary<Type, Array> EmptyArrays = new ConcurrentDictionary<Type, Array>();

        /// <summary>
        /// Creates a new instance of <see cref="ArrayQueryStringConverter"/> class.
        /// </summary>
        public ArrayQueryStringConverter()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ArrayQueryStringConverter"/> class.
        /// </summary>
        /// <param name="inner">The inner converter.</param>
        public ArrayQueryStringConverter(QueryStringConverter inner) : base(inner)
		{
		}

		/// <summary>
		/// Determines the underlying type of the <paramref name="type"/>, or <c>null</c> if none.
		/// </summary>
		/// <param name="type">A type.</param>
		/// <returns>The underlying type of the <paramref name="type"/>, or <c>null</c> if none.</returns>
		protected override Type GetUnderlyingType(Type type)
		{
			// Only array types are handled; returning null for anything else leaves the wrapped
			// converter in charge.
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			if (!type.IsArray)
			{
				return null;
			}

			return type.GetElementType();
		}

		/// <summary>
		/// Converts the specified <paramref name="parameter"/> to a string representation using the rules of the converter.
		/// </summary>
		/// <param name="parameter">An array object to convert into the human-readable string representation.</param>
		/// <param name="underlyingType">The type of underlying parameter.</param>
		/// <returns>The string representation of the <paramref name="parameter"/>.</returns>
		protected override string GetString(object parameter, Type underlyingType)
		{
			// A null array is written as an empty string, which GetValue reads back as an empty
			// array.
			var elements = (IEnumerable)parameter ?? Enumerable.Empty<object>();

			var items = elements.Cast<object>().Select(item => ConvertValueToStringCore(item, underlyingType));

			return String.Join(ItemSeparator, items);
		}

        /// <summary>
        /// Converts the specified string representation of an array object to the object using the rules of the converter.
        /// </summary>
        /// <param name="parameter">A string query parameter.</param>
		/// <param name="underlyingType">The type of underlying parameter.</param>
        /// <returns>The converted array object.</returns>
        protected override object GetValue(string parameter, Type underlyingType)
		{
			if (String.IsNullOrEmpty(parameter))
			{
				// Empty arrays are cached per element type and shared, so callers must not rely on
				// getting a fresh instance.
				return EmptyArrays.GetOrAdd(underlyingType, (type) => Array.CreateInstance(type, 0));
			}

			// StringSplitOptions.None keeps empty items, so "a,,b" yields three elements and the
			// middle one is converted from an empty string.
			string[] items = (parameter ?? String.Empty).Split(ItemsSeparator, StringSplitOptions.None);

			Array values = Array.CreateInstance(underlyingType, items.Length);

			for (int i = 0; i < items.Length; i++)
			{
				object value = ConvertStringToValueCore(items[i], underlyingType);
				values.SetValue(value, i);
			}

			return values;
		}
	}
}
