/*
 * Decides whether a request asks for calculation logging. Either its own ReturnCalculationLog flag
 * or the logging flag of its component definition must be true, and a null request or definition
 * counts as false.
 */
namespace IxbeDor.Insight.DataDefs.DataService.RequestConfigurations
{
    using IxbeDor.Insight.DataDefs.Components.Map;

    public static class RequestExtensions
    {
        public static bool IsLoggingEnabled(this DataRequestConfiguration request)
        {
            return request?.ReturnCalculationLog == true || request?.ComponentDefinition?.IsLoggingEnabled == true;
        }

        public static bool IsLoggingEnabled(this ProcessConfiguration request)
        {
            return request?.ReturnCalculationLog == true || request?.ComponentDefinition?.IsLoggingEnabled == true;
        }

        public static bool IsLoggingEnabled(this MapParameter request)
        {
            // For a map parameter, the second check goes to the IsLoggingEnabled overload for its
            // shape request configuration, which returns false for null. A null map parameter
            // short-circuits the whole chain.
            return request?.ReturnCalculationLog == true || request?.ShapeRequestConfiguration.IsLoggingEnabled() == true;
        }
    }
}
