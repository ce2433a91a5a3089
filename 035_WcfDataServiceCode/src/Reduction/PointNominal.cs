/*
 * Point with both axes categorical. Its chunk key is the (x, y) pair, so each distinct pair of
 * categories forms its own chunk.
 */
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public class PointNominal : Point
    {
        #region Attributes

        private string _x;
        private string _y;

        #endregion       

        public PointNominal(string x, string y, string seriesKey, ResultRow row) : base(seriesKey, row)
        {
            _x = x;
            _y = y;
        }

        public override ChunkKey GetChunkKey()
        {
            return new ChunkKey(_x, _y);
        }
    }
}
