using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	///     Represents a result of a metric query.
	/// </summary>
	internal sealed class MetricMultiResult : IQueryResult<SqlSelect>
	{
		private const string ResultColumnBaseName = "Result";
		private const string WeightColumnBaseName = "Weight";
		private const string TranslationColumnSuffix = "_Translation";
		private const string SubAggregationColumnSuffix = "_SubAggregation";

		/// <summary>
		///     Creates a new result object from a query object.
		/// </summary>
		/// <param name="tableName">
		///     Name of the table or temporary table to be created.
		/// </param>
		/// <param name="query">
		///     Query generating the result set.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     <paramref name="tableName" /> is <see langword="null" />. -or-
		///     <paramref name="query" /> is <see langword="null" />.
		/// </exception>
		public MetricMultiResult([NotNull] string tableName, [NotNull] MetricMultiQuery query)
		{
			// An empty name is rejected as well as null, and both cases throw
			// ArgumentNullException.
			if( string.IsNullOrEmpty( tableName ) )
				throw new ArgumentNullException( nameof( tableName ) );
			if( query == null )
				throw new ArgumentNullException( nameof( query ) );

			// The table is always a local temporary table, whatever name is passed in.
			Table = new SqlTable( tableName )
			{
				IsLocalTemporaryTable = true
			};
			Query = query;
			Results = new Dictionary<ColumnAggregation, SqlColumn>( query.Results.Count );
			Weights = new Dictionary<ColumnAggregation, SqlColumn>( query.Weights.Count );
			DrillDowns = new Dictionary<ColumnDrillDown, SqlColumn>( query.DrillDowns.Count );
			Translations = new Dictionary<ReaderColumn, SqlColumn>( query.Translations.Count );
			SubAggregations = new Dictionary<ColumnAggregation, IDictionary<AggregationKind, SqlColumn>>( query.SubAggregations.Count );

			var columns = new List<SqlColumn>( query.Select.Columns.Count );
			// These maps go from a selected SQL expression to every query column that uses it. One
			// expression can therefore produce several table columns, one for each entry in its
			// list.
			var results = GetColumnsByExpression( query.Results );
			var weights = GetColumnsByExpression( query.Weights );
			var drillDowns = GetColumnsByExpression( query.DrillDowns );
			var translations = GetColumnsByExpression( query.Translations );
			// Flattens the nested sub-aggregation map into (column, aggregation kind, type)
			// entries grouped by their SQL expression, so the select loop can look them up the
			// same way as the other groups.
			var subAggregations = MultiDictionary.ToMultiDictionary( query.SubAggregations.SelectMany(
				column => column.Value,
				(column, item) => new
				{
					column.Key,
					Aggregation = item.Key,
					item.Value
				} ), pair => pair.Value.Expression, pair => ( pair.Key, pair.Aggregation, pair.Value.Type ) );
			// A single generator is shared by all groups, so repeated base names such as "Result"
			// still yield distinct column names within the table.
			var namer = QueryExtensions.ColumnNameGenerator();

			// Each selected expression gets its columns from the first group that contains it,
			// tried in the order results, weights, drill-downs, translations, sub-aggregations. An
			// expression shared by a result and a weight is selected twice: its first place yields
			// the result columns and its second the weight columns.
			foreach( var column in query.Select.Columns )
			{
				// ReSharper disable once InlineOutVariableDeclaration
				IList<( ColumnAggregation Column, MetadataType Type )> aggregationColumns;
				// ReSharper disable once InlineOutVariableDeclaration
				IList<( ColumnDrillDown Column, MetadataType Type )> drillDownColumns;
				// ReSharper disable once InlineOutVariableDeclaration
				IList<( ReaderColumn Column, MetadataType Type )> readerColumns;
				// ReSharper disable once InlineOutVariableDeclaration
				IList<( ColumnAggregation Column, AggregationKind Subtype, MetadataType Type)> subAggregationColumns;

				if( results.TryGetValue( column, out aggregationColumns ) && !Results.ContainsKey( aggregationColumns[0].Column ) )
					AddColumns( Table, aggregationColumns, Results, columns, namer, ( _ ) => ResultColumnBaseName );
				else if( weights.TryGetValue( column, out aggregationColumns ) )
					AddColumns( Table, aggregationColumns, Weights, columns, namer, ( _ ) => WeightColumnBaseName );
				else if( drillDowns.TryGetValue( column, out drillDownColumns ) )
					AddColumns( Table, drillDownColumns, DrillDowns, columns, namer, ( x ) => x.Name );
				else if( translations.TryGetValue( column, out readerColumns ) )
					AddColumns( Table, readerColumns, Translations, columns, namer, ( x ) => x.Name + TranslationColumnSuffix );
				else if( subAggregations.TryGetValue( column, out subAggregationColumns ) )
					AddColumns( Table, subAggregationColumns, SubAggregations, columns, namer, ( x ) => x.Name + SubAggregationColumnSuffix );
				else
					throw new InvalidOperationException( string.Format( "Unknown expression in MetricMultiQuery: {0}.", column ) );
			}

			// The order of Columns follows query.Select.Columns, and within one expression it
			// follows the order of its list. Readers of the temporary table can rely on this order
			// matching the select list.
			Columns = columns.AsReadOnly();
		}

		/// <summary>
		///     Gets the query object executed on the server.
		/// </summary>
		public MetricMultiQuery Query { get; }

		/// <summary>
		///     Gets the set of columns that contains the queried column result subtotals.
		/// </summary>
		public IDictionary<ColumnAggregation, SqlColumn> Results { get; }

		/// <summary>
		///     Gets the set of columns that contains the queried column weight subtotals.
		/// </summary>
		public IDictionary<ColumnAggregation, SqlColumn> Weights { get; }

		/// <summary>
		///     Gets the set of columns that contains the queried column drill down values.
		/// </summary>
		public IDictionary<ColumnDrillDown, SqlColumn> DrillDowns { get; }

		/// <summary>
		///     Gets the set of columns that contains the queried column translated values.
		/// </summary>
		public IDictionary<ReaderColumn, SqlColumn> Translations { get; }

		/// <summary>
		///     Gets the set of columns that contains the queried column sub-aggregations subtotals.
		/// </summary>
		public IDictionary<ColumnAggregation, IDictionary<AggregationKind, SqlColumn>> SubAggregations { get; }

		/// <summary>
		/// Inverts a column-to-typed-expression map so that columns sharing the same SQL expression
		/// end up together under one key, each keeping its own metadata type.
		/// </summary>
		private static IDictionary<ISqlExpression, IList<(TKey Column, MetadataType Type)>> GetColumnsByExpression<TKey>( IDictionary<TKey, ITypedExpression<ISqlExpression>> dictionary ) 
		{
			if( dictionary == null )
				throw new ArgumentNullException( nameof( dictionary ) );

			return MultiDictionary.ToMultiDictionary( dictionary, x => x.Value.Expression, x => ( x.Key, x.Value.Type ) );
		}

		/// <summary>
		/// Creates one table column per item and records it both in the lookup dictionary and in
		/// the ordered column list. If the same query column appears twice, dictionary.Add throws
		/// and leaves the table partly built.
		/// </summary>
		private static void AddColumns<T>( SqlTable table,
			IEnumerable<(T Column, MetadataType Type)> items,
			IDictionary<T, SqlColumn> dictionary,
			ICollection<SqlColumn> columns,
			DBCore.NameGenerator namer,
			Func<T, string> nameSelector ) where T : ReaderColumn
		{
			if( table == null )
				throw new ArgumentNullException( nameof( table ) );
			if( items == null )
				throw new ArgumentNullException( nameof( items ) );
			if( dictionary == null )
				throw new ArgumentNullException( nameof( dictionary ) );
			if( columns == null )
				throw new ArgumentNullException( nameof( columns ) );
			if( namer == null )
				throw new ArgumentNullException( nameof( namer ) );
			if( nameSelector == null )
				throw new ArgumentNullException( nameof( nameSelector ) );

			foreach( var item in items )
				{
					// The base name depends on the query column, such as its Name or a fixed group
					// name. The namer then makes it unique across the whole table.
					var baseName = nameSelector( item.Column );
					var tcolumn = table.CreateColumn( namer.GetName( baseName ), item.Type );

					dictionary.Add( item.Column, tcolumn.Expression );
					columns.Add( tcolumn.Expression );
				}
		}

		/// <summary>
		/// The sub-aggregation variant stores each column under both the query column and its
		/// aggregation kind, so a single query column can own several table columns.
		/// </summary>
		private static void AddColumns<TKey, TSubKey>( SqlTable table,
			IEnumerable<(TKey Column, TSubKey Subtype, MetadataType Type)> items,
			IDictionary<TKey, IDictionary<TSubKey, SqlColumn>> dictionary,
			ICollection<SqlColumn> columns,
			DBCore.NameGenerator namer,
			Func<TKey, string> nameSelector ) where TKey : ReaderColumn
		{
			if( table == null )
				throw new ArgumentNullException( nameof( table ) );
			if( items == null )
				throw new ArgumentNullException( nameof( items ) );
			if( dictionary == null )
				throw new ArgumentNullException( nameof( dictionary ) );
			if( columns == null )
				throw new ArgumentNullException( nameof( columns ) );
			if( namer == null )
				throw new ArgumentNullException( nameof( namer ) );
			if( nameSelector == null )
				throw new ArgumentNullException( nameof( nameSelector ) );

			foreach( var item in items )
				{
					var baseName = nameSelector( item.Column );
					var tcolumn = table.CreateColumn( namer.GetName( baseName ), item.Type );

					// The two-key Add is an extension on the nested dictionary, which groups every
					// aggregation kind of the same query column under one inner map.
					dictionary.Add( item.Column, item.Subtype, tcolumn.Expression );
					columns.Add( tcolumn.Expression );
				}
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the column result.
		/// </summary>
		/// <param name="column">
		///     Query expression for the column result.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the column result.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a column result that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> Result( ColumnAggregation column )
		{
			// Types come from Query.Columns rather than from the maps captured in the constructor,
			// so the two sources have to stay consistent.
			return TypedExpr( column, Results, Query.Columns.Results );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the column result.
		/// </summary>
		/// <param name="column">
		///     Query expression for the column result.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the column result.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if <paramref name="column" /> is <see langword="null" />.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a column result that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> ResultOrDefault( ColumnAggregation column )
		{
			return TypedExprOrDefault( column, Results, Query.Columns.Results );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the column result weight.
		/// </summary>
		/// <param name="column">
		///     Query expression for the column weight.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the column result weight.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a column result weight that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> Weight( ColumnAggregation column )
		{
			return TypedExpr( column, Weights, Query.Columns.Weights );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the column result weight.
		/// </summary>
		/// <param name="column">
		///     Query expression for the column weight.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the column result weight.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if <paramref name="column" /> is <see langword="null" />.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a column result weight that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> WeightOrDefault( ColumnAggregation column )
		{
			return TypedExprOrDefault( column, Weights, Query.Columns.Weights );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the column drill down.
		/// </summary>
		/// <param name="column">
		///     Query expression for the column drill down.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the column drill down.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a column drill down that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> DrillDown( ColumnDrillDown column )
		{
			return TypedExpr( column, DrillDowns, Query.Columns.DrillDowns );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the column drill down.
		/// </summary>
		/// <param name="column">
		///     Query expression for the column drill down.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the column drill down.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if <paramref name="column" /> is <see langword="null" />.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a column drill down that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> DrillDownOrDefault( ColumnDrillDown column )
		{
			return TypedExprOrDefault( column, DrillDowns, Query.Columns.DrillDowns );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the translated value.
		/// </summary>
		/// <param name="column">
		///     Query expression for the translated value.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the translated value..
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a translated value that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> Translation( ReaderColumn column )
		{
			return TypedExpr( column, Translations, Query.Columns.Translations );
		}

		/// <summary>
		///     Gets the result column generated from the query expression for the translated value.
		/// </summary>
		/// <param name="column">
		///     Query expression for the translated value.
		/// </param>
		/// <returns>
		///		<para>
		///     Column generated from the query expression for the translated value..
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if <paramref name="column" /> is <see langword="null" />.
		/// 	</para>
		/// 	<para>
		///     -or- <see langword="null" /> if the query does not contain a translated value that
		///     matches <paramref name="column" />.
		/// 	</para>
		/// </returns>
		[CanBeNull]
		public ITypedExpression<SqlColumn> TranslationOrDefault( ReaderColumn column )
		{
			return TypedExprOrDefault( column, Translations, Query.Columns.Translations );
		}

		/// <summary>
		/// Throws when the key is missing from either dictionary, because the indexers throw
		/// KeyNotFoundException. This means the public non-OrDefault lookups never return null for
		/// an unknown column, despite their documentation.
		/// </summary>
		[NotNull]
		private static ITypedExpression<TExpr> TypedExpr<TKey, TExpr>( TKey key, IDictionary<TKey, TExpr> expressions, IDictionary<TKey, ITypedExpression<ISqlExpression>> types )
			where TExpr : ISqlExpression
		{
			if( expressions == null )
				throw new ArgumentNullException( nameof( expressions ) );
			if( types == null )
				throw new ArgumentNullException( nameof( types ) );

			// The column comes from this result, while the metadata type comes from the query's
			// own column map. Both have to contain the key.
			var expression = expressions[key];
			var type = types[key].Type;

			return expression.Typed( type );
		}

		/// <summary>
		/// Returns null only when this result has no column for the key. If the key is present here
		/// but missing from the query's type map, the call still throws.
		/// </summary>
		[CanBeNull]
		private static ITypedExpression<TExpr> TypedExprOrDefault<TKey, TExpr>( TKey key, IDictionary<TKey, TExpr> expressions, IDictionary<TKey, ITypedExpression<ISqlExpression>> types )
			where TExpr : ISqlExpression
		{
			if( expressions == null )
				throw new ArgumentNullException( nameof( expressions ) );
			if( types == null )
				throw new ArgumentNullException( nameof( types ) );

			TExpr expression;
			// ReSharper disable once InvertIf
			if( expressions.TryGetValue( key, out expression ) )
			{
				var type = types[key].Type;
				return expression.Typed( type );
			}

			return null;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return "Metric Multi Result";
		}

		/// <summary>
		///     Gets the information about the table or temporary table created by the server while executing the query.
		/// </summary>
		public SqlTable Table { get; }

		/// <summary>
		///     Gets the value that represents all the columns generated by the executed query.
		/// </summary>
		public ReadOnlyCollection<SqlColumn> Columns { get; }

		/// <summary>
		/// Exposes the metric query through the generic interface without widening the public Query
		/// property's type.
		/// </summary>
		IQuerySource<SqlSelect> IQueryResult<SqlSelect>.Query
		{
			get { return Query; }
		}
	}
}
