/*
 * Point with a numeric x and a categorical y label. It is chunked by the label, stores 0 as its
 * numeric Y, and passes every y-range test.
 */
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public class PointMixed : PointNumeric
    {
        #region Attributes

        private string _y;

        #endregion

     
        public PointMixed(double x, string y, string seriesKey, ResultRow row) : base(x, 0, seriesKey, row)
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
