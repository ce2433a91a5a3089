/*
 * Named list of points. Reduce hands the list to the reducer and wraps the result under the same
 * key.
 */
using System.Collections.Generic;

namespace WcfDataService.Code.Reduction
{
    public class Series
    {
        #region Atributes

        private List<Point> _points;
        private string _key;

        #endregion

        #region Public API

        public Series(List<Point> points, string key)
        {
            _points = points;
            _key = key;
        }

        public bool Empty
        {
            get
            {
                return _points.Count == 0;
            }
        }

        public int GetTotalPoints()
        {
            return _points.Count;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it change this series.
        /// </summary>
        public List<Point> GetAllPoints()
        {
            return _points;
        }

        public Series Reduce(Reducer reducer)
        {
            List<Point> reduced = reducer.Reduce(_points);
            return new Series(reduced, _key);
        }

        #endregion
    }
}
