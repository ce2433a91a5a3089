/*
 * Holds the points of one series together with its key; Reduce hands the point list to the reducer
 * and wraps the result in a new series under the same key.
 */
using System.Collections.Generic;
namespace WcfDataService.Code.Reduction
{
    public class Series
    
    {
        private List<Point> _points;

        public bool Empty
        {
            get
            {
                return _points.Count == 0;
            }
        }

        private string _key;

        public Series(List<Point> points, string key)
        {
            _points = points;
            _key = key;
        }

        public int GetTotalPoints()
        {
            return _points.Count;
        }

        /// <summary>
        /// Returns the backing list itself, not a copy.
        /// </summary>
        public List<Point> GetAllPoints()
        {
            return _points;
        }

        public Series Reduce(Reducer reducer)
        {
            return new Series(reducer.Reduce(_points), _key);
        }
    }
}
