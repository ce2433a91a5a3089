/*
 * Thins a list of scatter points down to a target count. Points are grouped into chunks by chunk
 * key and, inside each chunk, into series by series key. For mixed scatters only the largest
 * chunks are kept first. One Reducer is then applied to every chunk again and again. Between
 * passes its Fit call both checks the total and retunes the reducer, so the order is reduce, Fit,
 * reduce again. The remaining points are flattened back into one list.
 */
namespace WcfDataService.Code.Reduction
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using IxbeDor.Insight.Common;
	using log4net;

	public class ReduceProcessor
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ScatterPointsCleaner));
		/// <summary>
		/// Caps the extra passes after the first one; using them all up without fitting throws.
		/// </summary>
		private const int CYCLES_LIMIT = 30;
		
		public List<Point> Reduce(List<Point> points, EScatterType type, int maxPointsCount, int maxChunksCount)
		{
			_logger.InfoFormat("Initial number: {0}", points.Count);
			List<Chunk> chunks = SplitByChunkAndSeries(points);
			// Chunks are trimmed only for mixed scatters, and only when a positive limit is below
			// the current chunk count.
			if (type == EScatterType.Mixed && 0 < maxChunksCount && maxChunksCount < chunks.Count)
			{
				chunks = ReduceChunks(chunks, maxChunksCount);
				_logger.InfoFormat("Number of points after reduce chunks: {0}", GetTotalNumber(chunks));
			}

			int total = GetTotalNumber(chunks);
			if (total > maxPointsCount)
			{
				// The first pass runs with the constructor's settings; Fit is called only before
				// each later pass.
				Reducer reducer = new Reducer(chunks.Count, total, type);
				chunks = ReduceAll(chunks, reducer);				
				int counter = CYCLES_LIMIT;
				// Fit is evaluated before the counter, so every check also retunes the reducer
				// from the current total, even on the check that ends the loop.
				while ( !reducer.Fit(GetTotalNumber(chunks), maxPointsCount) && counter-- > 0)
				{					
					_logger.InfoFormat("Number of points: {0}; Counter: {1}", GetTotalNumber(chunks), counter);
					chunks = ReduceAll(chunks, reducer);
				}

				// Going below zero means the limit was used up without the total fitting.
				if (counter < 0)
				{
					throw new Exception();
				}

				_logger.InfoFormat("Total: {0}; Counter: {1}", GetTotalNumber(chunks), counter);
			}
			
			return GetAllPoints(chunks);
		}

		/// <summary>
		/// Keeps the maxChunksCount chunks with the most points, matched by key, and returns them
		/// in their original order rather than by size.
		/// </summary>
		private List<Chunk> ReduceChunks(List<Chunk> chunks, int maxChunksCount)
		{			
			var sortedChunks = chunks
				.OrderByDescending(chunk => chunk.GetTotalNumber())
				.Take(Math.Min(maxChunksCount, chunks.Count))
				.Select(chunk => chunk.Key)
				.ToHashSet();
			return chunks.Where(chunk => sortedChunks.Contains(chunk.Key)).ToList();
		}

		private int GetTotalNumber(List<Chunk> chunks)
		{
			int total = 0;
			foreach (Chunk chunk in chunks)
			{
				total += chunk.GetTotalNumber();
			}

			return total;
		}

		private List<Chunk> SplitByChunkAndSeries(List<Point> points)
		{
			// Two-level grouping: chunk key to series key to points, with input order kept within
			// each series.
			Dictionary<ChunkKey, Dictionary<string, List<Point>>> chunks = new Dictionary<ChunkKey, Dictionary<string, List<Point>>>();

			foreach (Point point in points)
			{
				ChunkKey chunkKey = point.GetChunkKey();
				Dictionary<string, List<Point>> seriesByBreakdown;
				if (!chunks.TryGetValue(chunkKey, out seriesByBreakdown))
				{
					seriesByBreakdown = new Dictionary<string, List<Point>>();
					chunks.Add(chunkKey, seriesByBreakdown);
				}

				string seriesKey = point.GetSeriesKey();
				List<Point> seriesPoints;
				if (!seriesByBreakdown.TryGetValue(seriesKey, out seriesPoints))
				{
					seriesPoints = new List<Point>();
					seriesByBreakdown.Add(seriesKey, seriesPoints);
				}

				seriesPoints.Add(point);
			}

			return CreateChunkAndSeries(chunks);
		}

		private List<Chunk> CreateChunkAndSeries(Dictionary<ChunkKey, Dictionary<string, List<Point>>> chunks)
		{
			List<Chunk> result = new List<Chunk>();
			foreach (KeyValuePair<ChunkKey, Dictionary<string, List<Point>>> pair in chunks)
			{
				List<Series> series = new List<Series>();
				foreach (KeyValuePair<string, List<Point>> seriesPair in pair.Value)
				{
					series.Add(new Series(seriesPair.Value, seriesPair.Key));
				}

				result.Add(new Chunk(series, pair.Key));
			}

			return result;
		}

		/// <summary>
		/// A lone chunk is always reduced and kept, even if it comes back empty. With several
		/// chunks, each must first pass the reducer's random chunk test, and empty results are
		/// dropped.
		/// </summary>
		private List<Chunk> ReduceAll(List<Chunk> chunks, Reducer reducer)
		{
			List<Chunk> result = new List<Chunk>();
			if (chunks.Count == 1)
			{
				result.Add(chunks[0].Reduce(reducer));
				return result;
			}
			foreach (Chunk chunk in chunks)
			{
				if (reducer.PassChunk(chunks.Count))
				{
					Chunk reduced = chunk.Reduce(reducer);
					if (!reduced.Empty)
					{
						result.Add(reduced);
					}
				}
			}

			return result;
		}

		private List<Point> GetAllPoints(List<Chunk> chunks)
		{
			List<Point> points = new List<Point>();
			foreach (Chunk chunk in chunks)
			{
				points.AddRange(chunk.GetAllPoints());
			}
			return points;
		}
	}
}
