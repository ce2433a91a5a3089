/*
 * Replaces the query string converter of the standard web HTTP behavior with one shared composite
 * that understands nullable values and arrays. The static constructor builds it once, so every
 * instance and operation uses the same converter and the same type cache.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    internal sealed class MetricsMartWebHttpBehavior : WebHttpBehavior
    {
        static MetricsMartWebHttpBehavior()
        {
            var nullableHandler = new NullableValueQueryStringConverter();
            // The array converter wraps the nullable converter, so array elements may be nullable,
            // for example int?[] parsed from "1,,3".
            var converters = new QueryStringConverter[]
                {
                    nullableHandler,
                    new ArrayQueryStringConverter(nullableHandler)
                };
            CustomQueryStringConverter = new CompositeQueryStringConverter(converters);
        }

        private static QueryStringConverter CustomQueryStringConverter { get; set; }

        protected override QueryStringConverter GetQueryStringConverter(
            OperationDescription operationDescription)
        {
            // The operation description is ignored, so every operation gets the same converter.
            return CustomQueryStringConverter;
        }
    }
}
