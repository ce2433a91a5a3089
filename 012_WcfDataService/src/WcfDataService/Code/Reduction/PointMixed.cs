/*
 * A point with a numeric X and a text Y: the Y text becomes its chunk key, the numeric Y is fixed
 * at 0, and Y range checks always pass.
 */
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public class PointMixed : PointNumeric
    {
        private string _y;

        public PointMixed(double x, string y, string seriesKey, ResultRow row)
            : base(x, 0, seriesKey, row)
        {
            _y = y;
        }

        public override ChunkKey GetChunkKey()
        {
            return new ChunkKey(_y);
        }

        public override bool InYLimits(double y1, double y2)
        {
            return true;
        }
    }
}
