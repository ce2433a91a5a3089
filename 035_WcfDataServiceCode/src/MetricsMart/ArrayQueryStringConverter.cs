/*
 * Converts array-typed query string parameters to and from one comma-separated string. Each
 * element is converted through the wrapped inner converter, or through the base converter if there
 * is none, so element types such as nullable values follow that converter's rules. Types that are
 * not arrays return a null underlying type, which makes WrapperQueryStringConverter handle them
 * unchanged.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    internal sealed class ArrayQueryStringConverter : WrapperQueryStringConverter
    {
        /// <summary>
        /// This can use ItemSeparator, even though it is declared later, because a const is fixed
        /// at compile time.
        /// </summary>
        private static readonly string[] ItemsSeparator = { ItemSeparator };

        /// <summary>
        /// Zero-length arrays are cached per element type and the same instance is returned for
        /// each empty parameter.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Array> EmptyArrays =
            new ConcurrentDictionary<Type, Array>();

        private const string ItemSeparator = ",";

        public ArrayQueryStringConverter()
        {
        }

        public ArrayQueryStringConverter(QueryStringConverter inner)
            : base(inner)
        {
        }

        protected override Type GetUnderlyingType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return type.IsArray ? type.GetElementType() : null;
        }

        protected override string GetString(object parameter, Type underlyingType)
        {
            // A null array becomes an empty string. With an int?[] holding 1, null and 3, and the
            // nullable converter as inner, the result is "1,,3".
            var enumerable = (IEnumerable) parameter ?? Enumerable.Empty<object>();
            var sequence = from object item
                in enumerable.Cast<object>()
                select ConvertValueToStringCore(item, underlyingType);

            return String.Join(ItemSeparator, sequence);
        }

        protected override object GetValue(string parameter, Type underlyingType)
        {
            // Both null and "" give an empty array, so "" can't stand for a single empty element.
            if (String.IsNullOrEmpty(parameter))
                return EmptyArrays.GetOrAdd(underlyingType, type => Array.CreateInstance(type, 0));

            // Empty segments are kept, so "1,,3" gives three elements, and the middle one is
            // converted from "".
            string[] itemStrings = (parameter ?? String.Empty).Split(ItemsSeparator, StringSplitOptions.None);
            var arrayValue = Array.CreateInstance(underlyingType, itemStrings.Length);
            for (int i = 0; i < itemStrings.Length; i++)
            {
                object itemValue = ConvertStringToValueCore(itemStrings[i], underlyingType);
                arrayValue.SetValue(itemValue, i);
            }
            return arrayValue;
        }
    }
}
