using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// Sends each type to the first listed converter that claims it, or to the built-in conversion
    /// when none does. The order of the converters therefore decides which one wins when several
    /// can convert a type.
    /// </summary>
    internal class CompositeQueryStringConverter : QueryStringConverter
    {
        public CompositeQueryStringConverter(params QueryStringConverter[] converters)
        {
            // A null array becomes an empty list, so lookups find no converter and every call
            // falls through to the base class.
            Converters = new ReadOnlyCollection<QueryStringConverter>(converters ?? new QueryStringConverter[0]);
            TypedConverters = new Dictionary<System.Type, QueryStringConverter>();
        }

        /// <summary>
        /// Gets the converters.
        /// </summary>
        public ReadOnlyCollection<QueryStringConverter> Converters { get; private set; }
        /// <summary>
        /// Caches the converter chosen per type, including null when none matched, so the scan runs
        /// once per type.
        /// </summary>
        private IDictionary<System.Type, QueryStringConverter> TypedConverters { get; set; }

        /// <summary>
        /// Finds the converter.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns> A QueryStringConverter </returns>
        private QueryStringConverter FindConverter(System.Type type)
        {
            QueryStringConverter tyConverter;
            lock (TypedConverters)
            {
                if (!TypedConverters.TryGetValue(type, out tyConverter))
                {
                    // Stores the result even when it is null, so a later call for the same type skips
                    // the scan.
                    return TypedConverters[type] = Converters.FirstOrDefault(item => item.CanConvert(type));
                }

                return tyConverter;
            }
        }

        /// <summary>
        /// Indicates if this <see cref = "T:System.ServiceModel.Dispatcher.QueryStringConverter" /> can convert a particular type or object.
        /// </summary>
        /// <param name="type">The type of object to convert from or to a <see cref="T:System.String" />.</param>
        /// <returns>true if the <see cref = "T:System.ServiceModel.Dispatcher.QueryStringConverter" /> can convert the object to and from a <see cref="T:System.String" />; otherwise, false.</returns>
        public override bool CanConvert(System.Type type)
        {
            // The built-in check runs first, but conversion itself still prefers a listed
            // converter over the base class.
            return base.CanConvert(type) || FindConverter(type) != null;
        }

        /// <summary>
        /// Converts the object to a <see cref="T:System.String" />.
        /// </summary>
        /// <param name="parameter">An object to convert to a <see cref="T:System.String" />.</param>
        /// <param name="parameterType">The type of object to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public override string ConvertValueToString(object parameter, System.Type parameterType)
        {
            // The converter lookup comes first, so a listed converter wins even for types the base
            // class could convert.
            var converter = FindConverter(parameterType);
            if (converter == null)
            {
                return base.ConvertValueToString(parameter, parameterType);
            }

            return converter.ConvertValueToString(parameter, parameterType);
        }

        /// <summary>
        /// Converts the <see cref="T:System.String" /> to an object.
        /// </summary>
        /// <param name="parameter">The <see cref="T:System.String" /> to convert to an object.</param>
        /// <param name="parameterType">The requested type.</param>
        /// <returns>the object that the String was converted to.</returns>
        public override object ConvertStringToValue(string parameter, System.Type parameterType)
        {
            var converter = FindConverter(parameterType);
            if (converter == null)
            {
                return base.ConvertStringToValue(parameter, parameterType);
            }

            return converter.ConvertStringToValue(parameter, parameterType);
        }
    }
}
