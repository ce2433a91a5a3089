/*
 * Base for points under reduction. It carries the key of the series the point belongs to and its
 * source row, and each subclass decides which chunk the point falls into.
 */
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Reduction
{
    public abstract class Point
    {
        #region Atributes

        private string _seriesKey;

        #endregion

        #region Public API

        public abstract ChunkKey GetChunkKey();

        public string GetSeriesKey()
        {
            return _seriesKey;
        }

        public ResultRow Row { get; private set; }

        #endregion
        public Point(string seriesKey, ResultRow row)
        {
            _seriesKey = seriesKey;
            Row = row;
        }
    }
}
