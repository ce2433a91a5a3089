/*
 * Thins a list of scatter points down to a requested count. Points are grouped by chunk key and
 * then by series key. For mixed plots the smallest chunks may be dropped first. A Reducer is then
 * applied to all chunks pass after pass until the total fits, with its radius, probability and
 * quotas shrinking after each pass. The Reducer keeps state across passes, so one instance serves
 * a whole Reduce call, and Fit runs between passes to retune it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace WcfDataService.Code.Reduction
{
    public class ReduceProcessor
    {
        /// <summary>
        /// Number of extra passes allowed after the first one; running out of them makes Reduce
        /// throw.
        /// </summary>
        private const int CYCLES_LIMIT = 30;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ScatterPointsCleaner));

        /// <summary>
        /// Returns the flattened points of the surviving chunks. Input already within
        /// maxPointsCount after the chunk step comes back regrouped but not thinned, and a
        /// maxChunksCount of zero or less disables chunk dropping.
        /// </summary>
        public List<Point> Reduce(List<Point> points, EScatterType type, int maxPointsCount, int maxChunksCount)
        {
            _logger.InfoFormat("Initial number: {0}", points.Count);
            var chunks = SplitByChunkAndSeries(points);

            // Reduce chunks
            if (type == EScatterType.Mixed && maxChunksCount > 0 && maxChunksCount < chunks.Count)
            {
                // Keeps only the largest chunks; for example, 40 chunks with maxChunksCount 10
                // leaves the 10 that hold the most points.
                chunks = ReduceChunks(chunks, maxChunksCount);
                _logger.InfoFormat("Number of points after reduce chunks: {0}", GetTotalNumber(chunks));
            }

            var totalNumber = GetTotalNumber(chunks);
            if (totalNumber > maxPointsCount)
            {
                // The reducer is sized from the counts before any pass, so its starting quotas do
                // not depend on maxPointsCount.
                var reducer = new Reducer(chunks.Count, totalNumber, type);
                chunks = ReduceAll(chunks, reducer);
                var counter = CYCLES_LIMIT;
                // Fit retunes the reducer from the current total before it reports whether the
                // goal is met, and the counter is decremented only when the goal is not met.
                // Starting from 30, the 31st failed check leaves the counter at -1 and ends the
                // loop.
                while (!reducer.Fit(GetTotalNumber(chunks), maxPointsCount) && counter-- > 0)
                {
                    _logger.InfoFormat("Number of points: {0}; Counter: {1}", GetTotalNumber(chunks), counter);
                    chunks = ReduceAll(chunks, reducer);
                }

                // The counter is negative only when every allowed pass ran and the total still
                // exceeds maxPointsCount.
                if (counter < 0)
                {
                    throw new Exception();
                }

                _logger.InfoFormat("Total: {0}; Counter: {1}", GetTotalNumber(chunks), counter);
            }

            return GetAllPoints(chunks);
        }

        /// <summary>
        /// Ties in size keep their original order because OrderByDescending is stable. The returned
        /// list keeps the input order of the chunks, not their size order.
        /// </summary>
        private List<Chunk> ReduceChunks(List<Chunk> chunks, int maxChunksCount)
        {
            var sortedChunks = chunks
                .OrderByDescending(chunk => chunk.GetTotalNumber())
                .Take(Math.Min(maxChunksCount, chunks.Count))
                .Select(chunk => chunk.Key)
                .ToHashSet();
            return chunks
                .Where(chunk => sortedChunks.Contains(chunk.Key))
                .ToList();
        }

        /// <summary>
        /// Buckets points into chunks, then into series inside each chunk; within a series the
        /// points stay in input order.
        /// </summary>
        private List<Chunk> SplitByChunkAndSeries(List<Point> points)
        {
            var chunks = new Dictionary<ChunkKey, Dictionary<string, List<Point>>>();
            foreach (var point in points)
            {
                var chunkKey = point.GetChunkKey();
                if (!chunks.TryGetValue(chunkKey, out var series))
                {
                    series = new Dictionary<string, List<Point>>();
                    chunks.Add(chunkKey, series);
                }

                var seriesKey = point.GetSeriesKey();
                if (!series.TryGetValue(seriesKey, out var currentSeries))
                {
                    currentSeries = new List<Point>();
                    series.Add(seriesKey, currentSeries);
                }

                currentSeries.Add(point);
            }

            return CreateChunkAndSeries(chunks);
        }
        private List<Chunk> CreateChunkAndSeries(Dictionary<ChunkKey, Dictionary<string, List<Point>>> chunks)
        {
            var result = new List<Chunk>();
            foreach (var chunk in chunks)
            {
                var series = new List<Series>();
                foreach (var point in chunk.Value)
                {
                    series.Add(new Series(point.Value, point.Key));
                }
                result.Add(new Chunk(series, chunk.Key));
            }
            return result;
        }

        /// <summary>
        /// Runs one thinning pass. A lone chunk is always reduced and kept, even when it comes back
        /// empty. With several chunks, each one may first be skipped at random by PassChunk, and
        /// chunks that come back empty are dropped.
        /// </summary>
        private List<Chunk> ReduceAll(List<Chunk> chunks, Reducer reducer)
        {
            var newList = new List<Chunk>();
            if (chunks.Count == 1)
            {
                newList.Add(chunks[0].Reduce(reducer));
                return newList;
            }

            foreach (var chunk in chunks)
            {
                if (!reducer.PassChunk(chunks.Count))
                {
                    continue;
                }

                var newChunk = chunk.Reduce(reducer);
                if (!newChunk.Empty)
                {
                    newList.Add(newChunk);
                }
            }

            return newList;
        }


        private List<Point> GetAllPoints(List<Chunk> chunks)
        {
            var points = new List<Point>();
            foreach (var chunk in chunks)
            {
                points.AddRange(chunk.GetAllPoints());
            }

            return points;
        }

        private int GetTotalNumber(List<Chunk> chunks)
        {
            var total = 0;
            foreach (var chunk in chunks)
            {
                total += chunk.GetTotalNumber();
            }

            return total;
        }

    }

    /// <summary>
    /// Holds the tuning for one reduction: a neighbourhood radius and neighbour limit for numeric
    /// and mixed points, a keep probability, a per-chunk quota and a shared random generator. Fit
    /// rescales these after each pass, so later passes are stricter.
    /// </summary>
    public class Reducer
    {
        private const int LIMIT_FOR_SHOW = 50000;
        private const int MAX_POINTS_INLINE = 200;
        private const int DEFAULT_NEIGHBOURS_NUMBER = 5;
        private readonly int _neighbours;
        /// <summary>
        /// Replaced by the caller's maximum on the first Fit call; until then PassChunk compares
        /// against 50000.
        /// </summary>
        private int _currentGoal = LIMIT_FOR_SHOW;
        private int _perChunk;
        private float _radius;

        private readonly EScatterType _type;
        private float _probability;

        public Reducer(int chunkCount, int totalCount, EScatterType type)
        {
            _type = type;
            switch (type)
            {
                case EScatterType.Numeric:
                    // This is the square root of 0.0001, so the radius is 0.01 in coordinates
                    // normalized to 0..1.
                    _radius = (float)Math.Pow(0.0001f, 0.5);
                    _neighbours = DEFAULT_NEIGHBOURS_NUMBER;
                    break;
                case EScatterType.Mixed:
                    // Scaled by chunk count: with 20 chunks the radius is 0.01 * 20 / 200 = 0.001.
                    _radius = (float)Math.Pow(0.0001f, 0.5) * chunkCount / MAX_POINTS_INLINE;
                    _neighbours = DEFAULT_NEIGHBOURS_NUMBER;
                    break;
                case EScatterType.Nominal:
                    // Starting keep rate; for example, 200000 points give 50000 / 200000 = 0.25.
                    // For the numeric and mixed types the probability stays 0 until the first Fit,
                    // so the first pass drops every crowded point.
                    _probability = ((float)LIMIT_FOR_SHOW) / totalCount;
                    break;
                default:
                    throw new ArgumentException("Invalid Scatter type:" + type);
            }

            // Per-chunk quota; for example, 10 chunks give 50000 / 10 = 5000.
            _perChunk = LIMIT_FOR_SHOW / chunkCount;
            // Seeded with the total, so repeated runs over the same input make the same random
            // choices.
            Random = new Random(totalCount);
        }

        private Random Random { get; }

        /// <summary>
        /// With maxCounts 10000 and currentTotal 40000 the ratio is 0.25. The per-chunk quota
        /// becomes a quarter and the radius four times wider, so the next pass keeps fewer points.
        /// Returns true once the total is at or below maxCounts.
        /// </summary>
        public bool Fit(int currentTotal, int maxCounts)
        {
            _currentGoal = maxCounts;
            _probability = (float)_currentGoal / currentTotal;
            _perChunk = (int)(_perChunk * _probability);
            _radius = _radius / _probability;
            return currentTotal <= _currentGoal;
        }

        /// <summary>
        /// Always passes when the quota exceeds seriesCount. Otherwise it passes when a draw in
        /// 0..seriesCount-1 is at most the quota; for example, a quota of 3 with 10 series passes 4
        /// draws in 10.
        /// </summary>
        public bool PassSeries(int seriesCount)
        {
            if (_perChunk > seriesCount)
            {
                return true;
            }

            if (Random.Next(seriesCount) <= _perChunk)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as PassSeries, but compared against the current goal instead of the per-chunk
        /// quota.
        /// </summary>
        public bool PassChunk(int chunkCount)
        {
            if (_currentGoal > chunkCount)
            {
                return true;
            }

            if (Random.Next(chunkCount) <= _currentGoal)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Nominal points are sampled at random. Numeric and mixed points go through the crowding
        /// filter, which casts them to PointNumeric.
        /// </summary>
        public List<Point> Reduce(List<Point> points)
        {
            return _type == EScatterType.Nominal ? ReduceNominal(points) : ReduceNumeric(points);
        }

        /// <summary>
        /// Keeps the first and last points, and each middle point that has at most _neighbours
        /// earlier kept points within its X step and Y band. More crowded points survive only with
        /// probability _probability. Kept points are returned in input order.
        /// </summary>
        private List<Point> ReduceNumeric(List<Point> points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            // Seeded with the list size, so lists of equal length get the same sequence of draws.
            var random = new Random(points.Count);
            var stepX = 0.0;
            var fromY = 0.0;
            var toY = 0.0;
            var newPoints = new List<int> { 0 };

            for (int i = 1; i < points.Count - 1; i++)
            {
                var point = (PointNumeric)points[i];
                var sameNeighbours = 0;
                stepX = point.GetLimit(true, false, (double)_radius);
                fromY = point.GetLimit(false, false, (double)_radius);
                toY = point.GetLimit(false, true, (double)_radius);
                // Scans the kept points from the newest back, stopping at the first one outside
                // the X step.
                for (int j = newPoints.Count - 1; j >= 0; j--)
                {
                    var oldPoint = (PointNumeric)points[newPoints[j]];

                    if (!oldPoint.InXLimit(stepX))
                    {
                        break;
                    }

                    if (!oldPoint.InYLimits(fromY, toY))
                    {
                        continue;
                    }

                    // The increment happens after the comparison, so with the default limit of 5
                    // the scan breaks on the seventh match, leaving the count above the limit.
                    if (sameNeighbours++ > _neighbours)
                    {
                        break;
                    }
                }

                if (sameNeighbours <= _neighbours)
                {
                    newPoints.Add(i);
                    continue;
                }

                if (random.NextDouble() < _probability)
                {
                    newPoints.Add(i);
                }
            }

            // Makes sure the final point is kept even when the crowding test rejected it.
            if (!newPoints.Contains(points.Count - 1))
            {
                newPoints.Add(points.Count - 1);
            }


            var result = new List<Point>();
            foreach (var index in newPoints)
            {
                result.Add(points[index]);
            }

            return result;
        }

        /// <summary>
        /// Keeps each point independently with probability _probability; at 0.25, for example,
        /// about one point in four survives.
        /// </summary>
        private List<Point> ReduceNominal(List<Point> points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            var random = new Random(points.Count);
            var result = new List<Point>();

            foreach (var point in points)
            {
                if (random.NextDouble() <= _probability)
                {
                    result.Add(point);
                }
            }

            // Keeps at least one point, so a non-empty input never comes back empty.
            if (result.Count == 0 && points.Count > 0)
            {
                result.Add(points[0]);
            }

            return result;
        }

    }
}
