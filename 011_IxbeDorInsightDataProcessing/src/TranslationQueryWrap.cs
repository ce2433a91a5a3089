using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Adapts a lookup query to both the translation and query-source contracts, so one object can
	/// be passed wherever either is expected; it exposes no sub-queries.
	/// </summary>
	internal sealed class TranslationQueryWrap : ITranslationQuery<ISqlQuery>, IQuerySource<ISqlQuery>
	{
		#region Constructors

		/// <summary>
		/// The suppression covers only the fields argument, which the attribute marks as allowed to
		/// be null.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Null is allowed.")]
		public TranslationQueryWrap(ObjectId translationId, ISqlQuery query, ExpressionIndex value, ExpressionIndex translation, IOrderedDictionary<string, ExpressionIndex> fields)
		{
			TranslationId = translationId;
			Query = query;
			Value = value;
			Translation = translation;
			// Fields is exposed through a read-only wrapper, so consumers cannot add or remove
			// filter fields through this object.
			Fields = fields.AsReadOnly();
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Kept private so the identifier surfaces only through the explicit interface Key.
		/// </summary>
		private ObjectId TranslationId { get; }

		#endregion

		#region ITranslationQuery Members

		/// <summary>
		/// Gets the key of a queried translation.
		/// </summary>
		/// <value>
		/// A function query or an element identifier.
		/// </value>
		object ITranslationQuery<ISqlQuery>.Key => TranslationId;

		/// <summary>
		/// Gets the value of the translation.
		/// </summary>
		/// <value>
		/// An expression or <see langword="null"/> if the translation expression
		/// should be used.
		/// </value>
		public ExpressionIndex Value { get; }

		/// <summary>
		/// Gets the translation expression.
		/// </summary>
		/// <value>
		/// A translation expression.
		/// </value>
		public ExpressionIndex Translation { get; }

		/// <summary>
		/// Gets the fields used to filter the translation.
		/// </summary>
		/// <value>
		/// A dictionary of expressions; the key is the name of the field.
		/// </value>
		public ReadOnlyOrderedDictionary<string, ExpressionIndex> Fields { get; }

		/// <summary>
		/// Gets the source of the translation.
		/// </summary>
		/// <value>
		/// A data source.
		/// </value>
		ISqlCode ITranslationQuery<ISqlQuery>.Source => Query;

		#endregion

		#region IQuerySource Members

		/// <summary>
		/// Gets the query.
		/// </summary>
		/// <value>
		/// A query.
		/// </value>
		public ISqlQuery Query { get; }

		/// <summary>
		/// Gets the sub-queries.
		/// </summary>
		/// <value>
		/// Always empty.
		/// </value>
		public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries => Sequence.EmptyReadOnlyList<IQueryResult<ISqlQuery>>();

		#endregion
	}
}
