/*
 * Holds the tuning state for one reduction run and thins point lists with it. For numeric and
 * mixed scatters the constructor sets a neighbourhood radius; for nominal ones it sets a keep
 * probability. It also sets a per-chunk series quota for every type. Fit rescales the probability,
 * quota and radius from the latest total. PassChunk, PassSeries and Reduce then use that state.
 */
namespace WcfDataService.Code.Reduction
{
	using System;
	using System.Collections.Generic;

	public class Reducer
	{
		private const int LIMIT_FOR_SHOW = 50000;
		private const int MAX_POINTS_INLINE = 200;
		private const int DEFAULT_NEIGHBOURS_NUMBER = 5;
		private static Random _random = new Random();

		private int _neighbours;
		private int _perChunk;
		private float _radius;
		private EScatterType _type;
		private float _probability;

		private int _currentGoal = LIMIT_FOR_SHOW;

		/// <summary>
		/// The base radius is sqrt(0.0001) = 0.01. For mixed scatters it is scaled by
		/// chunkCount/200, so 40 chunks give 0.002. The nominal probability is 50000/totalCount, so
		/// 200000 points give 0.25.
		/// </summary>
		public Reducer(int chunkCount, int totalCount, EScatterType type)
		{
			_type = type;
			switch (type)
			{
				case EScatterType.Numeric:
					_radius = (float)Math.Pow(0.0001, 0.5);
					_neighbours = DEFAULT_NEIGHBOURS_NUMBER;
					break;
				case EScatterType.Mixed:
					_radius = (float)Math.Pow(0.0001, 0.5) * chunkCount / MAX_POINTS_INLINE;
					_neighbours = DEFAULT_NEIGHBOURS_NUMBER;
					break;
				case EScatterType.Nominal:
					_probability = (float)LIMIT_FOR_SHOW / totalCount;
					break;
				default:
					throw new ArgumentException("Invalid Scatter type:" + type);
			}

			_perChunk = LIMIT_FOR_SHOW / chunkCount;			
		}

		/// <summary>
		/// With currentTotal 80000 and maxCounts 40000, the probability becomes 0.5, the quota
		/// halves and the radius doubles. The state changes whether or not the total already fits.
		/// </summary>
		public bool Fit(int currentTotal, int maxCounts)
		{
			_currentGoal = maxCounts;
			_probability = (float)_currentGoal / currentTotal;
			_perChunk = (int)(_perChunk * _probability);
			_radius /= _probability;
			return currentTotal <= _currentGoal;
		}

		/// <summary>
		/// Always passes while the quota exceeds seriesCount. Otherwise it passes when a draw from
		/// 0 to seriesCount-1 is at most the quota, so a quota of 10 over 100 series passes about
		/// 11 in 100.
		/// </summary>
		public bool PassSeries(int seriesCount)
		{
			if (_perChunk > seriesCount)
			{
				return true;
			}

			if (_random.Next(seriesCount) <= _perChunk)
			{
				return true;
			}

			return false;
		}
		
		public bool PassChunk(int chunkCount)
		{
			if (_currentGoal > chunkCount)
			{
				return true;
			}

			if (_random.Next(chunkCount) <= _currentGoal)
			{
				return true;
			}

			return false;
		}

		public List<Point> Reduce(List<Point> points)
		{
			if (_type == EScatterType.Nominal)
			{
				return ReduceNominal(points);
			}

			return ReduceNumeric(points);
		}	

		/// <summary>
		/// Keeps the first and last points. Each middle point is compared with the points already
		/// kept, newest first, stopping at the first one that fails InXLimit. The point is kept if
		/// at most _neighbours of those lie inside its Y limits. Otherwise it is kept only with
		/// probability _probability, which is zero for these types until Fit is first called.
		/// </summary>
		private List<Point> ReduceNumeric(List<Point> points)
		{
			Random random = new Random();
			double xLimitL = 0;
			double yLimitU = 0;
			double yLimitL = 0;

			List<int> indexes = new List<int>();
			indexes.Add(0);

			for (int i = 1; i < points.Count - 1; i++)
			{
				PointNumeric point = (PointNumeric)points[i];
				int insidePoints = 0;
				xLimitL = point.GetLimit(true, false, _radius);
				yLimitL = point.GetLimit(false, false, _radius);
				yLimitU = point.GetLimit(false, true, _radius);
				for (int j = indexes.Count - 1; j >= 0; j--)
				{
					PointNumeric compared = (PointNumeric)points[indexes[j]];
					if (!compared.InXLimit(xLimitL))
					{
						break;
					}

					if (compared.InYLimits(yLimitL, yLimitU))
					{
						if (insidePoints++ > _neighbours)
						{
							break;
						}
					}
				}

				if (insidePoints <= _neighbours)
				{
					indexes.Add(i);
					continue;
				}

				if (random.NextDouble() < _probability)
				{
					indexes.Add(i);
				}
			}

			if (!indexes.Contains(points.Count - 1))
			{
				indexes.Add(points.Count - 1);
			}

			List<Point> result = new List<Point>();
			foreach (int index in indexes)
			{
				result.Add(points[index]);
			}

			return result;
		}

		private List<Point> ReduceNominal(List<Point> points)
		{
			Random random = new Random();

			List<Point> reducedPoints = new List<Point>();
			foreach (Point point in points)
			{
				if (random.NextDouble() <= _probability)
				{
					reducedPoints.Add(point);
				}
			}

			// Keeps the first point when the random draws remove everything, so a non-empty input
			// never comes back empty.
			if (0 == reducedPoints.Count && points.Count > 0)
			{
				reducedPoints.Add(points[0]);
			}
			return reducedPoints;
		}
	}
}
