/*
 * Collects ExpressionIndex entries in insertion order, each created with the builder's current
 * NextIndex, and keeps a parallel list of their SQL expressions. Both Add overloads build the
 * entry and pass it through AddCore. AddCore appends to both lists before handing the entry to the
 * base builder, so Items[i].Expression and Values[i] stay aligned. Items and Values are read-only
 * views over the private lists, so they show later additions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    [DebuggerDisplay("Items = {Items.Count}, NextIndex = {NextIndex}")]
    public sealed class ExpressionIndexBuilder : ExpressionIndexCoreBuilder<ExpressionIndex>
    {
        public ExpressionIndexBuilder()
            : this(0)
        {
        }

        public ExpressionIndexBuilder(int startIndex)
            : base(startIndex)
        {
            // The read-only wrappers are created once over the mutable lists, so callers see each
            // later Add without being able to change the lists themselves.
            var items = new List<ExpressionIndex>();
            this.ItemsCore = items;
            this.Items = items.AsReadOnly();

            var values = new List<ISqlExpression>();
            this.ValuesCore = values;
            this.Values = values.AsReadOnly();
        }

        private IList<ExpressionIndex> ItemsCore { get; }

        public ReadOnlyCollection<ExpressionIndex> Items { get; }

        private IList<ISqlExpression> ValuesCore { get; }

        public ReadOnlyCollection<ISqlExpression> Values { get; }

        public ExpressionIndex Add(ISqlExpression expression, MetadataType type)
        {
            var index = new ExpressionIndex(expression, type, this.NextIndex);
            this.AddCore(index);
            return index;
        }

        public ExpressionIndex Add(ITypedExpression<ISqlExpression> expression)
        {
            var index = new ExpressionIndex(expression, this.NextIndex);
            this.AddCore(index);
            return index;
        }

        private void AddCore(ExpressionIndex value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            this.ItemsCore.Add(value);
            this.ValuesCore.Add(value.Expression);

            base.AddCore(value);
        }

        protected override IEnumerator<ExpressionIndex> GetEnumerator() => this.Items.GetEnumerator();
    }
}
