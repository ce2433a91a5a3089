/*
 * Gives keyed SQL expressions consecutive column positions. Each Add wraps the expression in an
 * ExpressionIndex stamped with the base class's NextIndex and stores it under its key. The base
 * then advances the counter and raises Added. Two insertion-ordered dictionaries, one of
 * ExpressionIndex values and one of bare expressions, are kept in step and exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataProcessing
{
	[DebuggerDisplay("Items = {" + nameof(Items) + ".Count}, " + nameof(NextIndex) + " = {" + nameof(NextIndex) + "}")]
	public sealed class ExpressionIndexBuilder<TKey> : ExpressionIndexCoreBuilder<KeyValuePair<TKey, ExpressionIndex>>
	{
		public ExpressionIndexBuilder()
			: this(0)
		{
		}

		public ExpressionIndexBuilder(int startIndex)
			: base(startIndex)
		{
			var itemsCore = new OrderedDictionary<TKey, ExpressionIndex>();
			this.ItemsCore = itemsCore;
			this.Items = itemsCore.AsReadOnly();

			var valuesCore = new OrderedDictionary<TKey, ISqlExpression>();
			this.ValuesCore = valuesCore;
			this.Values = valuesCore.AsReadOnly();
		}

		private IOrderedDictionary<TKey, ExpressionIndex> ItemsCore
		{
			get;
		}

		public ReadOnlyOrderedDictionary<TKey, ExpressionIndex> Items
		{
			get;
		}

		private IOrderedDictionary<TKey, ISqlExpression> ValuesCore
		{
			get;
		}

		public ReadOnlyOrderedDictionary<TKey, ISqlExpression> Values
		{
			get;
		}

		public ExpressionIndex Add(TKey key, ISqlExpression expression, MetadataType type)
		{
			// NextIndex is read before AddCore advances it, so the first Add on a builder started
			// at 0 gets index 0 and leaves NextIndex at 1.
			var value = new ExpressionIndex(expression, type, this.NextIndex);
			this.AddCore(key, value);
			return value;
		}

		public ExpressionIndex Add(TKey key, ITypedExpression<ISqlExpression> expression)
		{
			var value = new ExpressionIndex(expression, this.NextIndex);
			this.AddCore(key, value);
			return value;
		}

		private void AddCore(TKey key, ExpressionIndex value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			this.ItemsCore.Add(key, value);
			// Both dictionaries receive the same key in the same order, so Items and Values list
			// keys identically.
			this.ValuesCore.Add(key, value.Expression);
			this.AddCore(value);
		}

		protected override IEnumerator<KeyValuePair<TKey, ExpressionIndex>> GetEnumerator() => this.Items.GetEnumerator();
	}
}
