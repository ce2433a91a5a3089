/*
 * Turns a translation query's output into a local temporary SQL table, with one column per query
 * field, kept in the query's field order and exposed by name. When the query is a
 * TranslationTableQuery carrying metadata, each column is built from that metadata's dimension for
 * the field key; otherwise it is built from the field's key and value type. Wrap builds a nested
 * query that selects these columns back out of the temporary table and lists this result as its
 * only dependent query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class TranslationTableResult : IQueryResult<ISqlQuery>
	{
        public ITranslationQuery<ISqlQuery> Query { get; }

        public TranslationTableResult( string tableName, ITranslationQuery<ISqlQuery> query)
		{
			// A null or empty name both raise ArgumentNullException.
			if ( string.IsNullOrEmpty( tableName ) )
			{
				throw new ArgumentNullException( nameof( tableName ) );
			}
			if ( query == null )
			{
				throw new ArgumentNullException( nameof( query ) );
			}
			
			this.Table = new SqlTable( tableName )
			{
				IsLocalTemporaryTable = true
			};
			this.Query = query;

			// This is null when the query is not a TranslationTableQuery or has no metadata, and
			// that selects the type-based column branch below.
			TranslationTableObjectMetadata metadata = ( query as TranslationTableQuery )?.Metadata;

            // When metadata is present, every field key is looked up in metadata.Dimensions.
            this.Fields = ( from item in this.Query.Fields
							let column = metadata != null
											? this.Table.CreateColumn( metadata.Dimensions[ item.Key ] )
											: this.Table.CreateColumn( item.Key, item.Value.Type )
							select Pair.Create( item.Key, column ) )
							.ToOrderedDictionary()
							.AsReadOnly();

            // A field keyed "Item Id" is required. Name falls back to that same column when no
            // "Name" field exists, so Id and Name can then be one column.
            this.Id = this.Fields[ "Item Id" ];
			this.Name = this.Fields.GetValueOrDefault( "Name", this.Id );

			// Holds the underlying columns in the same order as Fields.
			this.Columns = this.Fields.Values.Expressions().ToList().AsReadOnly();
		}

		public ITypedExpression<SqlColumn> Id
        {
            get;
        }
		public ITypedExpression<SqlColumn> Name
        {
            get;
        }
        public ReadOnlyOrderedDictionary<string, ITypedExpression<SqlColumn>> Fields
        {
            get;
        }

		public ITranslationQuery<SqlSelect> Wrap()
		{
			return new OuterQuery( this );
		}
		
		public override string ToString()
		{
			return $"Translation {this.Query.Key}";
		}

		public SqlTable Table
        {
            get;
        }
		public ReadOnlyCollection<SqlColumn> Columns
        {
            get;
        }
		
		IQuerySource<ISqlQuery> IQueryResult<ISqlQuery>.Query => this.Query;

		private sealed class OuterQuery : ITranslationQuery<SqlSelect>
		{
			public OuterQuery( TranslationTableResult result )
			{
                if ( result == null )
                {
					throw new ArgumentNullException( nameof( result ) );
                }

                this.Key = result.Query.Key;
                this.Source = result.Table;

				// The value and translation indexes come back through out parameters. The
				// builder's values become the SELECT list over the temporary table.
				ExpressionIndexBuilder<string> fields = TranslationTableQuery.InitializeFields( result.Fields, out ExpressionIndex value, out ExpressionIndex translation );
                this.Fields = fields.Items;
                this.Value = value;
                this.Translation = translation;
                this.Query = new SqlSelect( this.Source, fields.Values.Values );
                // This result is recorded as the outer query's single source query.
                this.Queries = Sequence.Single<IQueryResult<ISqlQuery>>( result ).ToReadOnlyList();
			}
			public object Key
            {
                get;
            }
            public ISqlCode Source
            {
                get;
            }
			public ExpressionIndex Value
            {
                get;
            }
            public ExpressionIndex Translation
            {
                get;
            }
            public ReadOnlyOrderedDictionary<string, ExpressionIndex> Fields
            {
                get;
            }
            public SqlSelect Query
            {
                get;
            }
			public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries
            {
                get;
            }
		}
	}
}
