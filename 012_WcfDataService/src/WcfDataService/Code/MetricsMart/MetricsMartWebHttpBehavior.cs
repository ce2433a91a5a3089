using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using WcfDataService.Code.MetricsMart;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// A <see cref="T:System.ServiceModel.Description.WebHttpBehavior"/> implementation which uses a base <see cref="T:System.ServiceModel.Dispatcher.QueryStringConverter"/>
    /// that supports Nullable types and Arrays in query strings.
    /// </summary>
    internal sealed class MetricsMartWebHttpBehavior : WebHttpBehavior
    {
        /// <summary>
        /// One shared converter set is built once per process and handed to every endpoint using
        /// this behavior.
        /// </summary>
        static MetricsMartWebHttpBehavior()
        {
            var nullableValueQueryStringConverter = new NullableValueQueryStringConverter();
            // The array converter receives the same nullable converter instance as its inner
            // converter.
            var arrayQueryStringConverter = new ArrayQueryStringConverter(nullableValueQueryStringConverter);

            // Nullable is listed before array, so a type both accept goes to the nullable
            // converter.
            CustomQueryStringConverter = new CompositeQueryStringConverter(
                nullableValueQueryStringConverter,
                arrayQueryStringConverter
            );
        }

        /// <summary>
        /// Gets or sets the CustomQueryStringConverter.
        /// </summary>        
        private static QueryStringConverter CustomQueryStringConverter { get; set; }


        /// <summary>
        /// Gets the query string converter that will be used for conversion between 
        /// objects in parameters and strings in the URI.
        /// </summary>
        /// <param name="operationDescription">The operation for which the converter is needed.</param>
        /// <returns>A <see cref="T:System.ServiceModel.Dispatcher.QueryStringConverter"/> instance.</returns>
        protected override QueryStringConverter GetQueryStringConverter(OperationDescription operationDescription)
        {
            // Every operation gets the same shared instance, whatever operation is passed in.
            return CustomQueryStringConverter;
        }
    }
}
