/*
 * Builds a SELECT over a translation table. Every field is registered in an
 * ExpressionIndexBuilder. The field keyed "Item Id" becomes Value, and the field keyed "Name"
 * becomes Translation, falling back to Value when there is no "Name". The query selects all
 * registered fields from Source. Instances are built from a document's metadata, from a caller's
 * table and fields (directly or through Wrap), or as a copy over a duplicated table. The
 * ITranslationQuery members expose the metadata object id as the key, together with the source,
 * the indexes and the query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
  internal sealed class TranslationTableQuery : ITranslationQuery<SqlSelect>
  {
    public TranslationTableQuery(TranslationTable document, string locale = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
    {
      if (document == null) throw new ArgumentNullException(nameof(document));
      Metadata = MetadataService.GetTranslationTable(document);
      // The localized table name is used only when the document is localizable and locale is
      // non-empty. A null or empty locale falls back to Metadata.DbName.
      var tableName = document.IsLocalizable && locale?.Length > 0 ? StorageSchemaDefinition.GetLocalizedTranslationTableDbName(Metadata.DbName, locale) : Metadata.DbName;
      var table = new SqlTable(tableName);
      Source = table;

      // Each dimension is keyed by its Key and becomes a column created from table, so the SELECT
      // reads its fields from the table it names.
      var fields = InitializeFields(Metadata.Dimensions, item => item.Key, item => table.CreateColumn(item), out var value, out var translation);

      Fields = fields.Items;
      Value = value;
      Translation = translation;

      Query = new SqlSelect(Source, fields.Values.Values);
      Queries = queries.ToReadOnlyList();
    }

    public TranslationTableQuery(TranslationTableObjectMetadata metadata, SqlTable source, IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> fields, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
    {
      if (metadata == null) throw new ArgumentNullException(nameof(metadata));
      if (source == null) throw new ArgumentNullException(nameof(source));
      if (fields == null) throw new ArgumentNullException(nameof(fields));

      Metadata = metadata;
      Source = source;
      var fieldsIndex = InitializeFields(fields, out var value, out var translation);

      Fields = fieldsIndex.Items;
      Value = value;
      Translation = translation;

      Query = new SqlSelect(Source, fieldsIndex.Values.Values);
      Queries = queries.ToReadOnlyList();
    }

    /// <summary>
    /// The copy keeps the same Metadata and the same Queries collection instance. It duplicates the
    /// source table and casts each field expression to SqlColumn, then re-creates that column
    /// against the duplicated table with its original type.
    /// </summary>
    private TranslationTableQuery(TranslationTableQuery other)
    {
      if (other == null) throw new ArgumentNullException(nameof(other));
      Metadata = other.Metadata;
      var source = Source = other.Source.CreateCopy();
      var fields = InitializeFields(other.Fields, item => item.Key, item => TypedExpression.Typed(((SqlColumn)(object)item.Value.Expression).CreateCopy(source), item.Value.Type), out var value, out var translation);

      Fields = fields.Items;
      Value = value;
      Translation = translation;
      Query = new SqlSelect(Source, fields.Values.Values);
      Queries = other.Queries;
    }

    public TranslationTableObjectMetadata Metadata { get; }

    public SqlTable Source { get; }

    public ITypedExpression<ISqlExpression> this[string name] => Fields[name];

    /// <summary>
    /// Overload for key/value pairs. The pair's Key is the field key, and its Value, cast to
    /// ITypedExpression&lt;ISqlExpression&gt;, is the expression.
    /// </summary>
    public static ExpressionIndexBuilder<string> InitializeFields<T>(IEnumerable<KeyValuePair<string, T>> items, out ExpressionIndex value, out ExpressionIndex translation)
      where T : ITypedExpression<ISqlExpression>
    {
      return InitializeFields(items, item => item.Key, item => (ITypedExpression<ISqlExpression>)item.Value, out value, out translation);
    }

    /// <summary>
    /// Adds items to a new builder in enumeration order and keeps the index that Add returns for
    /// the exact keys "Item Id" and "Name".
    /// </summary>
    public static ExpressionIndexBuilder<string> InitializeFields<T>(IEnumerable<T> items, Func<T, string> keySelector, Func<T, ITypedExpression<ISqlExpression>> expressionSelector, out ExpressionIndex value, out ExpressionIndex translation)
    {
      if (items == null) throw new ArgumentNullException(nameof(items));
      if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
      if (expressionSelector == null) throw new ArgumentNullException(nameof(expressionSelector));

      value = null;
      translation = null;

      var builder = new ExpressionIndexBuilder<string>();
      foreach (var item in items)
      {
        var key = keySelector(item);
        var expression = expressionSelector(item);
        var index = builder.Add(key, expression);
        switch (key)
        {
          case "Item Id":
            value = index;
            break;
          case "Name":
            translation = index;
            break;
        }
      }

      // A missing "Item Id" is an error, but a missing "Name" is not. Example: fields {Item Id,
      // Code} leave translation null here, so it takes Item Id's index and both indexes are the
      // same.
      if (value == null) throw new InvalidOperationException(string.Format("Field with key {0} does not found in source.", "Item Id"));
      translation = translation ?? value;
      return builder;
    }

    public TranslationTableQuery CreateCopy()
    {
      return new TranslationTableQuery(this);
    }

    /// <summary>
    /// Each value is converted with TypedExpression.AsSimple, so a sequence of any
    /// ITypedExpression&lt;ISqlExpression&gt; subtype fits the public constructor.
    /// </summary>
    public static TranslationTableQuery Wrap<T>(TranslationTableObjectMetadata metadata, SqlTable source, IEnumerable<KeyValuePair<string, T>> fields, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
      where T : ITypedExpression<ISqlExpression>
    {
      return new TranslationTableQuery(metadata, source, fields.ChangeValueType(item => TypedExpression.AsSimple(item)), queries);
    }

    #region ITranslationQuery

    /// <summary>
    /// The key comes from the metadata object id rather than the table name, so localized tables
    /// and copies built from the same metadata report the same key.
    /// </summary>
    object ITranslationQuery<SqlSelect>.Key => Metadata.ObjectId;

    ISqlCode ITranslationQuery<SqlSelect>.Source => Source;

    public ExpressionIndex Value { get; }

    public ExpressionIndex Translation { get; }

    public ReadOnlyOrderedDictionary<string, ExpressionIndex> Fields { get; }

    public SqlSelect Query { get; }

    public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
    #endregion
  }
}
