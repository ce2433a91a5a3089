/*
 * A point whose X and Y are both text; the pair forms its chunk key, so points sharing both values
 * fall into one chunk.
 */
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public class PointNominal : Point
    {
        private string _x;

        private string _y;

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
