/*
 * Converts nullable value types to and from query-string text on top of the wrapper base class,
 * which calls GetUnderlyingType and, when that returns a type, routes to GetString or GetValue
 * here. Both handle the no-value case themselves (null becomes an empty string, an empty string
 * becomes null) and pass everything else on as the underlying type to the inner converter, or to
 * default conversion when there is none.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// A <see cref="T:System.ServiceModel.Dispatcher.QueryStringConverter"/> that supports nullable value types.
    /// </summary>
    internal sealed partial class NullableValueQueryStringConverter : WrapperQueryStringConverter
    {
        #region Fields

        /// <summary>
        /// Static cache shared by every instance, keyed by underlying type, so the reflection
        /// lookup runs once per type.
        /// </summary>
        private static readonly ConcurrentDictionary<System.Type, PropertyInfo> Properties = new ConcurrentDictionary<System.Type, PropertyInfo>();
        private static readonly string ValuePropertyName = Array.Find(typeof(Nullable<S>).GetProperties(), (item) => item.PropertyType == typeof(S)).Name;

        #endregion Fields

        #region Constructors

        public NullableValueQueryStringConverter()
        {
        }

        public NullableValueQueryStringConverter(QueryStringConverter inner)
            : base(inner)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Extracts the underlying type.
        /// </summary>
        /// <param name="type">The type.</param>
        protected override System.Type GetUnderlyingType(System.Type type)
        {
            // Returns null for non-nullable types, which makes the base class convert them
            // directly; for example int? yields int, while int yields null.
            return Nullable.GetUnderlyingType(type);
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="underlyingType">Type of the underlying.</param>
        protected override string GetString(object parameter, System.Type underlyingType)
        {
            if (parameter == null)
            {
                return string.Empty;
            }

            // For int this builds Nullable<int> and looks up the property named by
            // ValuePropertyName, then caches it.
            var property = Properties.GetOrAdd(underlyingType, (type) =>
                typeof(Nullable<>).MakeGenericType(type).GetProperty(ValuePropertyName)
            );

            var value = property.GetValue(parameter, null);

            return ConvertValueToStringCore(value, underlyingType);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="underlyingType">Type of the underlying.</param>
        protected override object GetValue(string parameter, System.Type underlyingType)
        {
            // Both null and "" mean no value, so "" for int? gives null while "5" goes on as int
            // and gives 5.
            if (string.IsNullOrEmpty(parameter))
            {
                return null;
            }

            return ConvertStringToValueCore(parameter, underlyingType);
        }

        #endregion Methods
    }
}
