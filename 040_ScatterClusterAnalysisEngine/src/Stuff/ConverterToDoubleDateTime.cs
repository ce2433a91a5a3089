/*
 * Maps a DateTime to its OLE Automation date number; any other value, including null, throws on
 * the cast.
 */
using System;

namespace ScatterClusterAnalysis.Engine.Stuff
{
    class ConverterToDoubleDateTime : ICoverterToDouble
    {
        #region ICoverterToDouble Members

        public double ToDouble(object aValue)
        {
            return ((DateTime)aValue).ToOADate();
        }

        #endregion ICoverterToDouble Members
    }
}
