/*
 * Groups the series of points under one chunk key and lets a reducer thin them out. Reduce asks
 * the reducer which series to keep, reduces each kept series through Series.Reduce, and returns a
 * new chunk with the same key.
 */
using System.Collections.Generic;

namespace WcfDataService.Code.Reduction
{
	public class Chunk
	{
		private List<Series> _series;
		private ChunkKey _key;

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

		public Chunk(List<Series> series, ChunkKey key)
		{
			_series = series;
			_key = key;
		}

		public int GetTotalNumber()
		{
			int total = 0;
			foreach (Series series in _series)
			{
				total += series.GetTotalPoints();
			}
			return total;
		}

		public List<Point> GetAllPoints()
		{
			List<Point> points = new List<Point>();
			foreach (Series series in _series)
			{
				points.AddRange(series.GetAllPoints());
			}
			return points;
		}

		/// <summary>
		/// Series whose reduction leaves no points are dropped, so the result may be Empty even
		/// when this chunk was not.
		/// </summary>
		public Chunk Reduce(Reducer reducer)
		{
			List<Series> newSeries = new List<Series>();
			foreach (Series series in _series)
			{
				if (reducer.PassSeries(_series.Count))
				{
					Series newSerie = series.Reduce(reducer);
					if (!newSerie.Empty)
					{
						newSeries.Add(newSerie);
					}
				}
			}
			return new Chunk(newSeries, _key);
		}
	}
}
