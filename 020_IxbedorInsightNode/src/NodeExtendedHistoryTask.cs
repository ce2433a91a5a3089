/*
 * Computes extended-history values (a delta and/or percent change between a value without history
 * and its historical value) for a query whose first series carries extended history options.
 * Create splits the query into two child tasks: one with history removed and one with plain
 * history over the same period. Their series are mapped side by side. CalculateAsync runs both
 * children and joins their results, so each cell list holds the values without history followed by
 * the historical values. CalculateExtendedHistory then folds each pair into one cell, using a
 * calculator chosen from the pre-history metadata type kind and the history flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    internal sealed class NodeExtendedHistoryTask : NodeMultiTask
    {
        NodeExtendedHistoryTask(NodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<INodeTask> children, IEnumerable<ResultSeriesMapping> mappings, HistoryOptions history, MetadataType metadataType)
            : base(calculation, parameters, children, mappings)
        {
            // The task is only valid for extended history, so both a null and a non-extended
            // history are rejected here as well as in Create.
            if (history == null) throw new ArgumentNullException(nameof(history));
            if (!history.IsExtended()) throw new ArgumentException("!history.IsExtended()", nameof(history));

            History = history;
            // The value type the series have before history is applied; GetCellsCalculator uses
            // its kind to choose int or float arithmetic.
            HistoryMetadataType = metadataType;
        }

        HistoryOptions History { get; set; }
        MetadataType HistoryMetadataType { get; set; }

        public static NodeExtendedHistoryTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            if (calculation == null) throw new ArgumentNullException(nameof(calculation));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // Only the first series' history options are read; every series is recomputed with
            // them.
            var serieses = parameters.Serieses.First();

            if (serieses.History == null)
            {
                throw new InvalidOperationException(string.Format("History does not specified on first series in a parameters."));
            }

            if (!serieses.History.IsExtended())
            {
                throw new InvalidOperationException(string.Format("History on first series in a parameters is not extended history."));
            }

            var history = serieses.History;

            // Child 0: a full copy of the query with History cleared on every series, giving
            // values without history.
            var newParameters = new ObjectQueryParameters(
                parameters,
                fullCopy: true,
                createSeries: item => new QuerySeries(item, fullCopy: true)
                {
                    History = null
                });
            // Child 1: same period but all delta and percent flags off, so this child returns raw
            // historical values for the calculator to compare against.
            var originalParameters = new ObjectQueryParameters(
                parameters,
                fullCopy: true,
                createSeries: item => new QuerySeries(item, fullCopy: true)
                {
                    History = new HistoryOptions(history.Period, percent: false, delta: false, percentFromOriginal: false, deltaFromOriginal: false)
                });

            var request = new INodeTask[]
            {
                calculation.CreateTask(newParameters),
                calculation.CreateTask(originalParameters),
            };

            // If either child task cannot be created, no task is built and the caller gets null.
            if (request.Any(child => child == null)) return null;

            // The first N result series come from child 0 and the next N from child 1; with 2
            // series the joined cells are [now0, now1, hist0, hist1].
            var mappings = ResultSeriesMapping.Create(parameters.Serieses.Count, 0)
                .Concat(ResultSeriesMapping.Create(parameters.Serieses.Count, 1));

            var metadata = MetadataService.Create(calculation.GetProject(parameters.SourceId))[parameters.SourceId, serieses.Source.ObjectId];
            // Metadata is looked up for the first series' source object, and its type before
            // history decides the arithmetic.
            var metadataType = QuerySeriesTypeBuilder.GetTypeBeforeHistory(parameters, parameters.DrillDowns, serieses, metadata);

            return new NodeExtendedHistoryTask(calculation, parameters, request, mappings, history, metadataType);
        }

        ResultTable CalculateExtendedHistory(ResultTable input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));

            var calculateCells = GetCellsCalculator();
            // Fake rows pass their input values through unchanged; only real rows are recomputed.
            Func<IEnumerable<ResultRow>, IEnumerable<ResultRow>> calculateRows = rows => rows
                .Select(row => new { row, values = !row.IsFake ? calculateCells(row.Values) : row.Values })
                .Select(a => new ResultRow(a.row.DrillDowns, a.values, a.row.IsFake));

            // Rows, partial rows, total cells and other cells are recomputed, while column
            // intervals and the total row count are copied as they are.
            var result = new ResultTable(null, null, null, null, null)
            {
                Rows = { calculateRows(input.Rows) },
                PartialRows = { input.PartialRows
                    .Select(item => new { item, rows = calculateRows(item.Value).ToItemCollection() })
                    .Select(a => Pair.Create(a.item.Key, a.rows)) },
                TotalCells = { calculateCells(input.TotalCells) },
                OtherCells = { calculateCells(input.OtherCells) },
                ColumnIntervals = { input.ColumnIntervals },
                TotalRowCount = input.TotalRowCount
            };

            return result;
        }

        Func<IReadOnlyList<ResultCell>, ItemCollection<ResultCell>> GetCellsCalculator()
        {
            switch (HistoryMetadataType.Kind)
            {
                case ETypeKind.Int:
                    // Delta treats a missing value as 0; percent is null when h is 0 or either
                    // side is null, through lifted nullable arithmetic.
                    var intCalculator = GetCalculateFunction<int?>(
                        History,
                        (o, h) => (o ?? 0) - (h ?? 0),
                        (o, h) => h == 0 ? null : (double?)o / h);
                    return cells => CalculateExtendedHistory(cells, intCalculator);

                case ETypeKind.Float:
                    var doubleCalculator = GetCalculateFunction<double?>(
                        History,
                        (o, h) => (o ?? 0d) - (h ?? 0d),
                        (o, h) => h == 0d ? null : o / h);
                    return cells => CalculateExtendedHistory(cells, doubleCalculator);

                default:
                    // Only Int and Float kinds can be compared; any other kind fails here.
                    throw new InvalidOperationException($"Invalid metadata type kind {HistoryMetadataType.Kind}!");
            }
        }

        public Func<T, T, object> GetCalculateFunction<T>(HistoryOptions history, Func<T, T, T> delta, Func<T, T, double?> percent)
        {
            if (history == null) throw new ArgumentNullException(nameof(history));

            // The FromOriginal flags swap the operands: with o=10, h=4, delta gives 6, or -6 when
            // swapped; percent gives 2.5, or 0.4 when swapped.
            Func<T, T, T> xdelta = history.DeltaFromOriginal ? (o, h) => delta(h, o) : delta;
            Func<T, T, double?> xpercent = history.PercentFromOriginal ? (o, h) => percent(h, o) : percent;

            // Delta sets bit 1 and Percent sets bit 2, so code 3 means both.
            var code = (history.Delta ? 1 : 0) + (history.Percent ? 2 : 0);
            switch (code)
            {
                // With neither flag set no calculator exists, and the caller receives null.
                case 0: return null;
                case 1: return (o, h) => (object)xdelta(o, h);
                case 2: return (o, h) => (object)xpercent(o, h);
                // The percent of the delta uses the unswapped percent function and picks its base
                // explicitly: o=10, h=4 gives (10-4)/4 = 1.5, or 6/10 = 0.6 with
                // PercentFromOriginal.
                case 3: return (o, h) => (object)percent(xdelta(o, h), history.PercentFromOriginal ? o : h);
                default: throw new InvalidOperationException($"Invalid code {code}!");
            }
        }

        ItemCollection<ResultCell> CalculateExtendedHistory<TSource>(IReadOnlyList<ResultCell> cells, Func<TSource, TSource, object> calculate)
        {
            if (cells == null) throw new ArgumentNullException(nameof(cells));
            if (cells.Count % 2 != 0) throw new ArgumentException($"{{cells.Count % 2 != 0}}, Count of cells is {cells.Count}.", nameof(cells));
            if (calculate == null) throw new ArgumentNullException(nameof(calculate));

            // A null cell value becomes default(TSource), which stays null for the nullable types
            // passed in here.
            Func<int, TSource> getValue = index => (TSource)(cells[index].Value ?? default(TSource));

            var newCells = new ItemCollection<ResultCell>(cells.Count / 2);
            var seriesesCount = Parameters.Serieses.Count;
            // Each output cell i pairs the value without history at i with the historical value at
            // i + seriesesCount, keeping the translation of cell i.
            for (int i = 0; i < cells.Count / 2; i++)
            {
                var origin = getValue(i);
                var historic = getValue(i + seriesesCount);

                var value = calculate(origin, historic);
                var newCell = new ResultCell(value, cells[i].Translation, null, null);

                newCells.Add(newCell);
            }

            return newCells;
        }

        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);
            var children = updater.UpdateTasks(this.Children);

            // Returns this same instance when no child changed, so callers can detect that no
            // update happened.
            if (!updater.IsUpdated) return this;

            // A changed child list yields a new task with the same mappings, history and metadata
            // type.
            var result = new NodeExtendedHistoryTask(this.Calculation, this.Parameters, children, this.Mappings, History, HistoryMetadataType);

            return result;
        }

        protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var childrenResults = await CalculateChildren(Children, cancellationToken).ConfigureAwait(false);

            // The join uses a copy of the parameters with every series of this task added back.
            var joinParameters = new ObjectQueryParameters(Parameters, fullCopy: true, createSeries: null);
            joinParameters.AllSerieses.Add(Parameters.AllSerieses);

            // fullJoin is false; the joined table is then converted into extended-history cells.
            var result = JoinChildren(joinParameters, Children, childrenResults, Mappings, fullJoin: false);
            return CalculateExtendedHistory(result);
        }

        public override string ToString()
        {
            var series = Parameters.Serieses.First();
            // The parameters kept by this task still hold the extended history, so it is shown
            // here.
            return "<Extended History> " + series.History.ToString();
        }
    }
}
