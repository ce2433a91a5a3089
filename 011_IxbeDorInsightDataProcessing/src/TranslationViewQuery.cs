/*
 * Wraps a SQL query with an item id column and a display name column as a translation source.
 * Create builds such a query from in-memory key/value pairs as a UNION ALL of constant selects,
 * one row per pair. Each key goes in the first column and each value in the second, indexed 0 and
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class TranslationViewQuery : ITranslationQuery<ISqlQuery>
	{
		public TranslationViewQuery(object key, ISqlQuery query, ExpressionIndex value, ExpressionIndex translation = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			this.Key = key;
			this.Value = value;
			// Without a separate translation, the value column also serves as the name, so both
			// Fields entries point to the same index.
			this.Translation = translation ?? this.Value;
			this.Fields = new OrderedDictionary<string, ExpressionIndex>(2)
				{
					{ "Item Id", this.Value },
					{ "Name", this.Translation }
				}
				.AsReadOnly();

			this.Query = query;
			this.Queries = queries.ToReadOnlyList();
		}

		public static TranslationViewQuery Create<TKey, TValue>(object key, IEnumerable<KeyValuePair<TKey, TValue>> items, MetadataType valueType, MetadataType translationType)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (valueType == null)
				throw new ArgumentNullException(nameof(valueType));
			if (translationType == null)
				throw new ArgumentNullException(nameof(translationType));

			// Each row holds SQL constants whose database types come from the metadata kinds, with
			// alias prefixes Key and Value.
			var allSelects = items.Select(item => new SqlSelect()
			{
				Columns =
				{
					new SqlConstant(valueType.Kind.ToDbType(), item.Key) { AliasPrefix = "Key" },
					new SqlConstant(translationType.Kind.ToDbType(), item.Value) { AliasPrefix = "Value" },
				}
			}).ToList();

			// An empty items sequence is rejected here, after the selects are built, because the
			// column references below need a first select.
			var firstSelect = allSelects.FirstOrDefault() ?? throw new ArgumentException("Sequence is empty.", nameof(items));
			var union = new SqlUnion(allSelects) { All = true };
			// Columns are referenced through the union, using the first select's columns;
			// positions 0 and 1 match the column order in every select.
			var value = new ExpressionIndex(firstSelect.Columns[0].Reference(union), valueType, 0);
			var translation = new ExpressionIndex(firstSelect.Columns[1].Reference(union), translationType, 1);
			return new TranslationViewQuery(key, union, value, translation);
		}

		private ReadOnlyOrderedDictionary<string, ExpressionIndex> Fields
		{
			get;
		}

		public object Key
		{
			get;
		}

		ISqlCode ITranslationQuery<ISqlQuery>.Source => this.Query;

		public ExpressionIndex Value
		{
			get;
		}

		public ExpressionIndex Translation
		{
			get;
		}

		ReadOnlyOrderedDictionary<string, ExpressionIndex> ITranslationQuery<ISqlQuery>.Fields => this.Fields;

		public ISqlQuery Query
		{
			get;
		}

		public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries
		{
			get;
		}
	}
}
