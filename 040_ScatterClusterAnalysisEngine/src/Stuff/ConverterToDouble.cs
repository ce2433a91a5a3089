using System;

namespace ScatterClusterAnalysis.Engine.Stuff
{
    class ConverterToDouble : ICoverterToDouble
    {
        #region Fields

        private static ICoverterToDouble _converterToDouble;
        private static ICoverterToDouble _converterToDoubleDateTime;

        #endregion Fields

        #region Properties

        public static ICoverterToDouble SimpleConverter
        {
            get
            {
                return _converterToDouble ?? (_converterToDouble = new ConverterToDouble());
            }
        }

        public static ICoverterToDouble DateTimeConverter
        {
            get
            {
                return _converterToDoubleDateTime ?? (_converterToDoubleDateTime = new ConverterToDoubleDateTime());
            }
        }

        #endregion Properties

        #region ICoverterToDouble implementation

        /// <summary>
        /// Values that are not IConvertible, null included, map to 0. Passing a null format
        /// provider means the current culture applies to strings.
        /// </summary>
        public double ToDouble(object aValue)
        {
            var convertible = aValue as IConvertible;

            return convertible != null ? convertible.ToDouble(null) : 0;
        }

        #endregion ICoverterToDouble implementation
    }
}
