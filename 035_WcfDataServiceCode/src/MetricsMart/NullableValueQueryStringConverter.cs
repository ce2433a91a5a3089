/*
 * Converts nullable value types in query strings, treating an empty or missing string as null and
 * null as an empty string. Other values are converted as their underlying type through the inner
 * converter or the base converter. Reading the value of a boxed nullable goes through a
 * PropertyInfo that is looked up once for each underlying type and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    internal sealed partial class NullableValueQueryStringConverter : WrapperQueryStringConverter
    {
        /// <summary>
        /// Cache of the reflected value property of Nullable&lt;T&gt;, keyed by T and filled on
        /// first use.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo> Properties =
            new ConcurrentDictionary<Type, PropertyInfo>();

        /// <summary>
        /// The property name is found once by reflection on Nullable&lt;S&gt;, as the first
        /// property whose type is S, and then used for every closed Nullable type.
        /// </summary>
        private static readonly string ValuePropertyName =
            Array.Find(typeof (Nullable<S>).GetProperties(),
                        item => item.PropertyType == typeof (S)).Name;

        public NullableValueQueryStringConverter()
        {
        }

        public NullableValueQueryStringConverter(QueryStringConverter inner)
            : base(inner)
        {
        }

        protected override Type GetUnderlyingType(Type type)
        {
            // Returns null for types that are not Nullable<T>, so the wrapper passes them on
            // unchanged.
            return Nullable.GetUnderlyingType(type);
        }

        protected override string GetString(object parameter, Type underlyingType)
        {
            if (parameter == null)
                return String.Empty;

            var property = Properties.GetOrAdd(underlyingType, type =>
                {
                    Type nullableType = typeof (Nullable<>).MakeGenericType(type);
                    return nullableType.GetProperty(ValuePropertyName);
                });

            var value = property.GetValue(parameter, null);
            return ConvertValueToStringCore(value, underlyingType);
        }

        protected override object GetValue(string parameter, Type underlyingType)
        {
            // Both null and "" map to null; any other text goes to the underlying type's
            // conversion, so "5" for int? gives 5.
            if (String.IsNullOrEmpty(parameter))
                return null;

            return ConvertStringToValueCore(parameter, underlyingType);
        }
    }
}
