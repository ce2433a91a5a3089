/*
 * Keeps rows of one model type for an object plan. A selector turns the plan into one or more
 * plans that build the inner row container, and all loading, updating and editing goes through it.
 * Load and Update fetch rows through ReadRows, which pins the date range to an interval, builds a
 * query and returns a lazy sequence that runs only when the row container enumerates it. The
 * IObjectContainer methods are explicit and call the protected virtual ones, so a subclass
 * override also changes what interface callers get.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;


namespace Ixbedor.Insight.Node.Services
{
    internal abstract class ObjectContainer<TModel> : IObjectContainer
    {
        /// <summary>
        /// The default selector wraps the plan in a one-element array, so the row container works
        /// from this plan alone.
        /// </summary>
        protected ObjectContainer(ObjectPlan plan, LogWriter? log = null)
            : this(plan, item => new[] { item }, log) { }

        protected ObjectContainer(ObjectPlan plan, Func<ObjectPlan, IReadOnlyList<ObjectPlan>> selector, LogWriter? log = null)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            this.Plan = plan;
            this.Log = log;
            // Plan is assigned before the selector runs, and the selector gets that same plan.
            var plans = selector(Plan);
            this.Rows = new RowContainer<TModel>(plans, Log);
        }

        protected RowContainer<TModel> Rows { get; set; }
        protected LogWriter? Log { get; set; }
        

        /// <inheritdoc />
        public override string ToString() => $"Container [{Plan}]";


        protected virtual void Load(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The full load reads over the date range of the row container's default plan, not
            // over a range passed in.
            var iterator = this.ReadRows(Rows, Rows.DefaultPlan.DateRange, cancellationToken);
            Rows.Load(iterator, cancellationToken);
        }

        protected virtual void Update(ObjectUpdate update, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (update == null) throw new ArgumentNullException(nameof(update));
            // Any delete runs before the reload. An update with neither range set does nothing.
            if (update.DeleteRange.HasValue)
                this.Rows.Delete(update.DeleteRange.Value, cancellationToken);
            if (update.LoadRange.HasValue)
            {
                var iterator = this.ReadRows(Rows, update.LoadRange.Value, cancellationToken);
                Rows.Update(update.LoadRange.Value, iterator, cancellationToken);
            }
        }

        protected virtual void EditRows(EditRows edit, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (edit == null) throw new ArgumentNullException(nameof(edit));
            Rows.EditRows(edit.Rows, cancellationToken);
        }

        protected IEnumerable<T> ReadRows<T>(RowContainer<T> container, DateTimeRange range, CancellationToken cancellationToken = default)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            // The range is pinned to the container's interval before the query is built, so the
            // query's bounds come from that interval rather than from the raw range.
            var interval = container.PinInterval(range);
            var builder = new ObjectQueryBuilder();
            var query = builder.Build(container.DefaultPlan, container.Metadata, interval);
            // No extra SQL parameters are passed, and logging uses this container's log.
            return container.ObjectAccessor.ReadRows(container.DefaultPlan.SourceId, query, null, Log, cancellationToken);
        }
        

        /// <inheritdoc />
        public ObjectPlan Plan { get; }

        /// <inheritdoc />
        public ModelMetadata Metadata => Rows.Metadata;
        

        /// <inheritdoc />
        void IObjectContainer.Load(CancellationToken cancellationToken) => Load(cancellationToken);

        /// <inheritdoc />
        void IObjectContainer.Update(ObjectUpdate update, CancellationToken cancellationToken) => Update(update, cancellationToken);

        /// <inheritdoc />
        void IObjectContainer.EditRows(EditRows edit, CancellationToken cancellationToken) => EditRows(edit, cancellationToken);
        

        public DateTime? GetLastDate(ModelContainers containers, UserFilterValues? filters, LogWriter? log = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (containers == null) throw new ArgumentNullException(nameof(containers));
            var rowFilters = RowContainerFilters<TModel>.Create(filters.MakeUserFilters(Metadata.Metadata.Dimensions), null);
            // The raw last date is read with the caller's log, but the adjusted result below is
            // logged to this container's own log.
            var dateBeforAdjust = this.Rows.GetLastDate(rowFilters, cancellationToken: cancellationToken, log: log);
            // The stored document for the plan's object is fetched from the project of the plan's
            // source and used to fit the raw date to its interval.
            var date = LastObjectDate.AdjustToInterval(
                (IStorableDocument)containers.Projects[this.Plan.SourceId].GetAccessor(Plan.ObjectId.ObjectType).Get(Plan.ObjectId), 
                dateBeforAdjust);
            LastObjectDate.LogResult(Log, dateBeforAdjust, date);
            return date;

        }
    }
}
