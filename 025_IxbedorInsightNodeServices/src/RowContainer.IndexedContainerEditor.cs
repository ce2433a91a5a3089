/*
 * Applies a batch of add, update and delete edits to an indexed container. EditRows turns each
 * EditRow into an UpdateItem via ToUpdateItem. Updates and deletes find their row through the
 * ModelKeysIndexes lookup. Adds binary-search for the row set covering their time and then for
 * their sorted position in that set. Items are grouped by row set, and adds with no row set become
 * new rows before everything goes to ContainerIndex.EditRows. The editor starts disabled with a
 * reason set, and edits throw until DisableReason is cleared.
 */
namespace Ixbedor.Insight.Node.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataProcessing;

    internal sealed partial class RowContainer<TModel>
    {
        private partial class IndexedContainerEditor
        {
            private IndexedContainerEditor(
                RowContainerIndex containerIndex,
                IList<RowSet> rowSets,
                Comparer<TModel> modelComparer,
                string rowTimeDimensionKey,
                ETimeInterval indexInterval,
                IEnumerable<KeyValuePair<string, Type>> keys,
                RowUpdater rowUpdater,
                IObjectAccessor<TModel> objectAccessor)
            {
                this.ContainerIndex = containerIndex;
                this.RowSets = rowSets;
                this.ModelComparer = modelComparer;
                this.RowTimeDimensionKey = rowTimeDimensionKey;
                // Row set used for rows without a time; GetInsertIndex returns null when this
                // index is negative.
                this.NullDateRowSetIndex = this.RowSets.IndexOf(item => !item.PeriodStart.HasValue);
                this.IndexInterval = indexInterval;
                this.ModelKeys = keys.ToReadOnlyList();
                this.RowUpdater = rowUpdater;
                // Starts empty, so every update and delete resolves to no row until it is filled.
                this.ModelKeysIndexes = new Dictionary<ModelKey, RowIndex>();
                this.ObjectAccessor = objectAccessor;
                this.DisableReason = "Editor index was not calculated.";
            }

            public static IndexedContainerEditor Create(RowContainerIndex containerIndex, IEnumerable<DimensionMetadata> keyDimensions)
            {
                if (containerIndex == null)
                {
                    throw new ArgumentNullException(nameof(containerIndex));
                }

                if (keyDimensions == null)
                {
                    throw new ArgumentNullException(nameof(keyDimensions));
                }

                var container = containerIndex.IndexManager.Container;
                var rowUpdater = new RowUpdater(container);
                var rowSets = containerIndex.IndexedContainer.RowSets;
                var modelComparer = containerIndex.ModelComparer;
                var rowTimeDimensionKey = containerIndex.RowTimeDimensionKey;
                // Pairs each key dimension with its runtime type. The query is lazy until the
                // constructor calls ToReadOnlyList.
                var keys =
                    keyDimensions.Select(
                        item => Pair.Create(item.Key, item.Type.Kind.GetRuntimeType(false)));

                return new IndexedContainerEditor(
                    containerIndex,
                    rowSets,
                    modelComparer,
                    rowTimeDimensionKey,
                    containerIndex.Frequency.ToTimeInterval(),
                    keys,
                    rowUpdater,
                    container.ObjectAccessor);
            }

            private IReadOnlyCollection<KeyValuePair<string, Type>> ModelKeys { get; }

            private Dictionary<ModelKey, RowIndex> ModelKeysIndexes { get; set; }

            private RowContainerIndex ContainerIndex { get; }

            private IList<RowSet> RowSets { get; }

            private Comparer<TModel> ModelComparer { get; }

            private string RowTimeDimensionKey { get; }
            
            private ETimeInterval IndexInterval { get; }

            private IObjectAccessor<TModel> ObjectAccessor { get; }

            private string DisableReason { get; set; }

            private bool IsEnabled => string.IsNullOrEmpty(this.DisableReason);

            private int NullDateRowSetIndex { get; }

            private RowUpdater RowUpdater { get; }

            /// <summary>
            /// Throws before any work when disabled. The bool comes from ContainerIndex.EditRows.
            /// </summary>
            public bool EditRows(IEnumerable<EditRow> rows)
            {
                if (rows == null)
                {
                    throw new ArgumentNullException(nameof(rows));
                }

                if (!this.IsEnabled)
                {
                    throw new InvalidOperationException($"Edit is disabled: {this.DisableReason}");
                }

                ICollection<TModel> newRows;
                var updates = this.GetUpdates(rows, out newRows);

                return this.ContainerIndex.EditRows(updates, newRows, CancellationToken.None);
            }

            /// <summary>
            /// For example, take an update resolved to set 2, an add with no row set, and a delete
            /// of an unknown key. The result holds one group for set 2, newRows holds the add's
            /// model, and the delete is dropped. ToList makes ToUpdateItem run exactly once per
            /// row; the returned sequence is lazy over that list.
            /// </summary>
            private IEnumerable<KeyValuePair<int, IEnumerable<UpdateItem>>> GetUpdates(
                IEnumerable<EditRow> rows,
                out ICollection<TModel> newRows)
            {
                var updates =
                    rows.Select(this.ToUpdateItem)
                        .GroupBy(item => item.RowSetIndex)
                        .ToList();

                newRows =
                    updates.Where(updateGroup => !updateGroup.Key.HasValue)
                           .SelectMany(updateGroup => updateGroup, (updateGroup, update) => new { updateGroup, update })
                           .Where(b => b.update.Action == EditRowAction.Add)
                           .Select(b => b.update.Row)
                           .ToList();

                return updates.Where(item => item.Key.HasValue).Select(item => Pair.Create(item.Key.Value, item.AsEnumerable()));
            }

            /// <summary>
            /// An add is rejected if its key is already indexed, then created and placed. A delete
            /// only needs its location and keeps a default Row. An update whose key is not found
            /// keeps a null index and default model, so GetUpdates discards it.
            /// </summary>
            private UpdateItem ToUpdateItem(EditRow row)
            {
                RowIndex rowIndex = null;
                var model = default(TModel);
                switch (row.Action)
                {
                    case EditRowAction.Add:
                        var modelKey = this.GetModelKey(row);
                        if (this.ModelKeysIndexes.ContainsKey(modelKey))
                        {
                            throw new InvalidOperationException("Row with the same key are already exists");
                        }

                        model = this.RowUpdater.CreateNew(row);
                        rowIndex = this.GetInsertIndex(model);
                        break;
                    case EditRowAction.Delete:
                        rowIndex = this.GetUpdateIndex(row);
                        break;
                    case EditRowAction.Update:
                        rowIndex = this.GetUpdateIndex(row);
                        if (rowIndex != null)
                        {
                            var oldModel = RowSets[rowIndex.SetIndex].Rows[rowIndex.Index];
                            model = this.RowUpdater.UpdateExisting(row, oldModel);
                        }

                        break;
                }

                return
                    new UpdateItem
                        {
                            RowSetIndex = rowIndex?.SetIndex,
                            Index = rowIndex?.Index,
                            Action = row.Action,
                            Row = model
                        };
            }

            /// <summary>
            /// Without a time dimension, every row uses EmptyDateTimeMarker. Otherwise the row time
            /// is moved to its interval start with default calendar options, and a missing time
            /// goes to NullDateRowSetIndex. A negative row-set result means no set fits, so the
            /// caller treats the row as new.
            /// </summary>
            private RowIndex GetInsertIndex(TModel model)
            {
                var rowTime =
                    string.IsNullOrEmpty(this.RowTimeDimensionKey)
                        ? EmptyDateTimeMarker
                        : this.ObjectAccessor.GetRowTime(model, this.RowTimeDimensionKey)
                            ?.IntervalStart(this.IndexInterval, default(CalendarOptions));
                var setIndex = rowTime == null
                                   ? this.NullDateRowSetIndex
                                   : BinarySearch(this.RowSets, 0, this.RowSets.Count - 1, rowTime.Value);
                if (setIndex < 0)
                {
                    return null;
                }

                var index = BinarySearch(this.RowSets[setIndex].Rows, model, this.ModelComparer);
                if (index < 0)
                {
                    // A negative search result is the bitwise complement of the insertion point
                    // that keeps rows sorted by ModelComparer; ~(-4) gives 3.
                    index = ~index;
                }
                
                return new RowIndex(setIndex, index);
            }

            /// <summary>
            /// Returns null when the row's key is not in ModelKeysIndexes.
            /// </summary>
            private RowIndex GetUpdateIndex(EditRow row)
            {
                if (row == null)
                {
                    throw new ArgumentNullException(nameof(row));
                }

                var modelKey = this.GetModelKey(row);

                return this.ModelKeysIndexes.GetValueOrDefault(modelKey, null);
            }
        }
    }
}
