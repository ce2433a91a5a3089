using System;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// Generic base class for <see cref="T:System.ServiceModel.Dispatcher.QueryStringConverter"/> which wrap types into to a specifc type of <see cref="T:System.ServiceModel.Dispatcher.QueryStringConverter"/>
    /// </summary>
    internal abstract class WrapperQueryStringConverter : QueryStringConverter
    {
        /// <summary>
        /// Returns null when the type is not wrapped, and the public members use that null to
        /// decide whether to unwrap.
        /// </summary>
        protected abstract System.Type GetUnderlyingType(System.Type type);

        protected abstract string GetString(object parameter, System.Type underlyingType);

        protected abstract object GetValue(string parameter, System.Type underlyingType);

        /// <summary>
        /// Initializes a new instance of the <see cref="WrapperQueryStringConverter"/> class.
        /// </summary>
        protected WrapperQueryStringConverter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WrapperQueryStringConverter"/> class.
        /// </summary>
        /// <param name="inner">The inner.</param>
        protected WrapperQueryStringConverter(QueryStringConverter inner)
        {
            // May be null, in which case the Core methods and CanConvert fall back to the built-in
            // QueryStringConverter.
            InnerConverter = inner;
        }

        /// <summary>
        /// Gets the inner converter.
        /// </summary>
        public QueryStringConverter InnerConverter
        {
            get;
            private set;
        }

        /// <summary>
        /// Converts the value to string core.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        protected string ConvertValueToStringCore(object parameter, System.Type parameterType)
        {
            if (InnerConverter != null)
            {
                return InnerConverter.ConvertValueToString(parameter, parameterType);
            }
            return base.ConvertValueToString(parameter, parameterType);
        }

        /// <summary>
        /// Converts the string to value core.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        protected object ConvertStringToValueCore(string parameter, System.Type parameterType)
        {
            if (InnerConverter != null)
            {
                return InnerConverter.ConvertStringToValue(parameter, parameterType);
            }
            return base.ConvertStringToValue(parameter, parameterType);
        }

        /// <summary>
        /// Indicates whether a specific type can be wrapped.
        /// </summary>
        /// <param name="type">The type.</param>
        public sealed override bool CanConvert(System.Type type)
        {
            // A type is accepted when its underlying type, or the type itself if not wrapped, is
            // convertible by the inner or built-in converter.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var underlyingType = GetUnderlyingType(type) ?? type;
            if (InnerConverter != null)
            {
                return InnerConverter.CanConvert(underlyingType);
            }
            return base.CanConvert(underlyingType);
        }

        /// <summary>
        /// Converts the value to string.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        public sealed override string ConvertValueToString(object parameter, System.Type parameterType)
        {
            // Sealed so subclasses change behavior only through the three abstract hooks.
            if (parameterType == null)
            {
                throw new ArgumentNullException("parameterType");
            }

            // Only wrapped types go to GetString; other types convert unchanged through the inner
            // or built-in converter.
            var underlyingType = GetUnderlyingType(parameterType);
            if (underlyingType != null)
            {
                return GetString(parameter, underlyingType);
            }
            return ConvertValueToStringCore(parameter, parameterType);
        }

        /// <summary>
        /// Converts the string to value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        public sealed override object ConvertStringToValue(string parameter, System.Type parameterType)
        {
            if (parameterType == null)
            {
                throw new ArgumentNullException("parameterType");
            }

            // Only wrapped types go to GetValue, which decides how empty input is handled; other
            // types parse unchanged.
            var underlyingType = GetUnderlyingType(parameterType);
            if (underlyingType != null)
            {
                return GetValue(parameter, underlyingType);
            }
            return ConvertStringToValueCore(parameter, parameterType);
        }
    }
}
