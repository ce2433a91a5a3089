/*
 * Builds a translation query for an OLAP dimension that selects every column of a translation
 * table, rewriting only the "Name" column according to the chosen display type. The constructor
 * takes the key from the incoming result's query and uses the result's table as the source. It
 * passes a per-column selector to TranslationTableQuery.InitializeFields, which supplies the field
 * index together with the value and translation indexes. The incoming result becomes the single
 * entry of Queries.
 */
namespace IxbeDor.Insight.DataProcessing
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using IxbeDor.Insight.Common;
  using IxbeDor.Insight.DBCore.SqlLayer;

  internal sealed class OlapTranslationQuery : ITranslationQuery<SqlSelect>
  {
    private static readonly SqlConstant Space = new SqlConstant(" ");

    public OlapTranslationQuery(TranslationTableResult result, OlapDimensionDisplayType displayType)
    {
      if (result == null)
      {
        throw new ArgumentNullException("result");
      }

      this.Key = result.Query.Key;
      this.Source = result.Table;

      // The "Item Id" column is looked up once here, so every rewritten Name expression refers to
      // that same key column.
      Func<KeyValuePair<string, ITypedExpression<SqlColumn>>, ITypedExpression<ISqlExpression>> expressionSelector = this.ExpressionSelector(displayType, result.Fields["Item Id"]);

      ExpressionIndex value;
      ExpressionIndex translation;
      ExpressionIndexBuilder<string> fieldsBuilder = TranslationTableQuery.InitializeFields(result.Fields, item => item.Key, expressionSelector, out value, out translation);

      this.Fields = fieldsBuilder.Items;
      this.Value = value;
      this.Translation = translation;

      // The select list is taken from the builder after the Name rewrite, so the SQL carries the
      // display form and not the raw name.
      this.Query = new SqlSelect(this.Source, fieldsBuilder.Values.Values);
      this.Queries = Sequence.Single<IQueryResult<ISqlQuery>>(result).ToReadOnlyList();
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

    private Func<KeyValuePair<string, ITypedExpression<SqlColumn>>, ITypedExpression<ISqlExpression>> ExpressionSelector(OlapDimensionDisplayType type, ITypedExpression<ISqlExpression> keyExpression)
    {
      Func<KeyValuePair<string, ITypedExpression<SqlColumn>>, ITypedExpression<ISqlExpression>> translation;
      switch (type)
      {
      case OlapDimensionDisplayType.Key:
        // Key display discards the name column's own expression entirely, so for key 7 the row
        // shows just 7.
        translation = item => item.Value.Transform((SqlColumn v) => keyExpression.Expression);
        break;

      case OlapDimensionDisplayType.TextKey:
        // TextKey puts the name first, so a name "Paris" with key 7 reads "Paris 7".
        translation = item => item.Value.Transform(v => SqlExtensions.Concat(v.Expression, Space, keyExpression.Expression));
        break;

      case OlapDimensionDisplayType.KeyText:
        // KeyText puts the key first, so the same row reads "7 Paris".
        translation = item => item.Value.Transform(v => SqlExtensions.Concat(keyExpression.Expression, Space, v.Expression));
        break;

      default:
        // An unrecognised display type fails here, while the query is being constructed, rather
        // than later when fields are selected.
        throw new ArgumentOutOfRangeException("type", type, null);
      }

      // The match on "Name" is an exact, case-sensitive string comparison, so a column keyed
      // "name" passes through unchanged.
      return item => item.Key == "Name" ? translation(item) : item.Value;
    }
  }
}
