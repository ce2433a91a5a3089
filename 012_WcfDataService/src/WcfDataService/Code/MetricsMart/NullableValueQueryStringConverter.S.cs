namespace WcfDataService.Code.MetricsMart
{
    internal sealed partial class NullableValueQueryStringConverter
    {
        /// <summary>
        /// Any value type: ValuePropertyName reads the name of Nullable&lt;S&gt;'s value property from it.
        /// </summary>
        private struct S
        {
        }
    }
}
