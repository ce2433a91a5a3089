/*
 * Base for query string converters that handle a family of wrapper types, such as arrays or
 * nullables, by reducing them to an underlying type. A subclass supplies GetUnderlyingType, and
 * when that returns a type, also GetString and GetValue. Types it returns null for are passed
 * unchanged to the inner converter, or to the base QueryStringConverter if there is no inner. The
 * public overrides are sealed, so every subclass follows this same order of steps.
 */
using System;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    internal abstract class WrapperQueryStringConverter : QueryStringConverter
    {
        /// <summary>
        /// When null, the standard QueryStringConverter rules are used for values and for
        /// CanConvert checks.
        /// </summary>
        public QueryStringConverter InnerConverter { get; private set; }

        protected WrapperQueryStringConverter()
        {
        }

        protected WrapperQueryStringConverter(QueryStringConverter inner)
        {
            InnerConverter = inner;
        }

        protected abstract Type GetUnderlyingType(Type type);

        /// <summary>
        /// Subclasses call this for the parts of a wrapped value, so nested wrappers chain: the
        /// array converter passes elements to its inner nullable converter, which then passes the
        /// underlying type on.
        /// </summary>
        protected string ConvertValueToStringCore(object parameter, Type parameterType)
        {
            return InnerConverter == null
                ? base.ConvertValueToString(parameter, parameterType)
                : InnerConverter.ConvertValueToString(parameter, parameterType);
        }

        protected object ConvertStringToValueCore(string parameter, Type parameterType)
        {
            return InnerConverter == null
                ? base.ConvertStringToValue(parameter, parameterType)
                : InnerConverter.ConvertStringToValue(parameter, parameterType);
        }

        public sealed override bool CanConvert(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // A wrapper type counts as convertible when its underlying type is; for example, int?
            // is checked as int.
            type = GetUnderlyingType(type) ?? type;
            return InnerConverter == null
                ? base.CanConvert(type)
                : InnerConverter.CanConvert(type);
        }

        public sealed override string ConvertValueToString(object parameter, Type parameterType)
        {
            if (parameterType == null)
                throw new ArgumentNullException("parameterType");

            var underlyingType = GetUnderlyingType(parameterType);
            // Null parameters are passed to GetString as well, and each subclass decides what they
            // become.
            if (underlyingType != null)
                return GetString(parameter, underlyingType);

            return ConvertValueToStringCore(parameter, parameterType);
        }

        protected abstract string GetString(object parameter, Type underlyingType);

        public sealed override object ConvertStringToValue(string parameter, Type parameterType)
        {
            if (parameterType == null)
                throw new ArgumentNullException("parameterType");

            var underlyingType = GetUnderlyingType(parameterType);
            if (underlyingType != null)
                return GetValue(parameter, underlyingType);

            return ConvertStringToValueCore(parameter, parameterType);
        }

        protected abstract object GetValue(string parameter, Type underlyingType);
    }
}
