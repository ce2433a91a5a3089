/*
 * Declares one contract for turning an arbitrary object value into a double.
 */
using IxbeDor.Insight.DataDefs;

namespace ScatterClusterAnalysis.Engine.Stuff
{
    interface ICoverterToDouble
    {
        double ToDouble(object aValue);
    }
}
