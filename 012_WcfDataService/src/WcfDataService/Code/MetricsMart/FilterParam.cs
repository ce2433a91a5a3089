using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// One filter of a metrics mart request: the values a column (Name) may take. Filters of the same
    /// name are merged by MetricsMartDataService. In the query string an item reads "name:value"
    /// (FilterParamTypeConverter); several items are separated by commas (ArrayQueryStringConverter).
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:metrics-mart")]
    [TypeConverter(typeof(FilterParamTypeConverter))]
    public sealed class FilterParam
    {
        public FilterParam()
        {
            Values = new string[0];
        }

        public FilterParam(string name, params string[] values)
        {
            Name = name;
            Values = values ?? new string[0];
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string[] Values { get; set; }

        public override string ToString()
        {
            return Name + FilterParamTypeConverter.NameSeparator + String.Join(FilterParamTypeConverter.NameSeparator.ToString(), Values ?? new string[0]);
        }
    }
}
