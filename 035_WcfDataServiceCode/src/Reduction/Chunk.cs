/*
 * Groups series that share one ChunkKey and reduces them together. Reduce asks the reducer about
 * each series and reduces the series that pass. Series that end up with no points are dropped, and
 * the result is a new chunk under the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.Reduction
{
    public class Chunk
    {
        #region Attributes

        private List<Series> _series;
        private ChunkKey _key;

        #endregion
  
        #region Public API

        public Chunk(List<Series> series, ChunkKey key)
        {
            _series = series;
            _key = key;
        }

        /// <summary>
        /// True when the chunk holds no series. A chunk whose series have no points is not empty.
        /// </summary>
        public bool Empty
        {
            get
            {
                return _series.Count <= 0;
            }
        }

        public ChunkKey Key
        {
            get
            {
                return _key;
            }
        }

        public int GetTotalNumber()
        {
            int number = 0;
            foreach (Series s in _series)
                number += s.GetTotalPoints();
            return number;
        }

        public List<Point> GetAllPoints()
        {
            List<Point> points = new List<Point>();
            foreach (Series s in _series)
                points.AddRange(s.GetAllPoints());
            return points;
        }

        /// <summary>
        /// PassSeries gets the same series count for every series, not the series itself. The
        /// original chunk is left unchanged.
        /// </summary>
        public Chunk Reduce(Reducer reducer)
        {
            List<Series> series = new List<Series>();
            Series serie;
            foreach (Series s in _series)
            {
                if (reducer.PassSeries(_series.Count))
                {
                    serie = s.Reduce(reducer);
                    if (!serie.Empty)
                        series.Add(serie);
                }
            }
            return new Chunk(series, _key);
        }

        #endregion

    }
}
