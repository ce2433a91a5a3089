/*
 * Abstract base of the reduction points: it keeps the key of the series a point belongs to and its
 * source result row, while subclasses choose the chunk key.
 */
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public abstract class Point
    {
        private string _seriesKey;

        public abstract ChunkKey GetChunkKey();

        public string GetSeriesKey()
        {
            return _seriesKey;
        }

        public ResultRow Row 
        { 
            get; 
            private set; 
        }

        public Point(string seriesKey, ResultRow row)
        {
            _seriesKey = seriesKey;
            Row = row;
        }
    }
}
