/*
 * Sends each query string type to the first listed converter that can handle it, and uses the
 * standard QueryStringConverter for any type none of them accepts. The choice for each type is
 * made once and cached, including the case where no converter matches. CanConvert accepts a type
 * if either the base or any listed converter does, and both conversion methods prefer a listed
 * converter over the base.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    internal class CompositeQueryStringConverter : QueryStringConverter
    {
        public CompositeQueryStringConverter(params QueryStringConverter[] converters)
        {
            // The converters are kept in the order given, and that order decides which one wins;
            // passing null leaves the list empty.
            Converters = new ReadOnlyCollection<QueryStringConverter>(converters ?? new QueryStringConverter[0]);
            TypedConverters = new Dictionary<Type, QueryStringConverter>();
        }

        public ReadOnlyCollection<QueryStringConverter> Converters { get; private set; }

        private IDictionary<Type, QueryStringConverter> TypedConverters { get; set; }

        /// <summary>
        /// Caches the first matching converter per type, including null when none matches. The
        /// plain Dictionary is locked, because one instance is shared across requests.
        /// </summary>
        private QueryStringConverter FindConverter(Type type)
        {
            QueryStringConverter converter;
            lock (TypedConverters)
            {
                return TypedConverters.TryGetValue(type, out converter)
                    ? converter
                    : (TypedConverters[type] = Converters.FirstOrDefault(item => item.CanConvert(type)));
            }
        }

        public override bool CanConvert(Type type)
        {
            // For an int?[] with the converters set up in MetricsMartWebHttpBehavior, the nullable
            // converter is asked first about int?[] itself. The array converter is then asked
            // about its element int?, which its inner converter reduces to int, so the array
            // converter is cached for that type.
            var isConvertable = base.CanConvert(type) || FindConverter(type) != null;
            return isConvertable;
        }

        public override string ConvertValueToString(object parameter, Type parameterType)
        {
            var converter = FindConverter(parameterType);
            // A listed converter is used even when the base could also convert the type.
            return converter == null
                ? base.ConvertValueToString(parameter, parameterType)
                : converter.ConvertValueToString(parameter, parameterType);
        }

        public override object ConvertStringToValue(string parameter, Type parameterType)
        {
            var converter = FindConverter(parameterType);
            return converter == null
                ? base.ConvertStringToValue(parameter, parameterType)
                : converter.ConvertStringToValue(parameter, parameterType);
        }
    }
}
