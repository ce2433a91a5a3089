/*
 * Builds, from a DB mapping document and an ordered list of dimension items, the per-connection
 * SELECT query parts that read external rows, along with indexes that map each selected column
 * back to an item's position in the record. The constructor loads constants, parameters and the
 * deploy data source; InternalCreateMapper must then run, which the Create overloads do. It first
 * groups ElementMappers by source alias (IndexIdealFields), then walks every root source and its
 * joined sources recursively, opening a new QueryParts whenever a table's data source differs from
 * its parent's, registering mapped, derived, empty and key fields, and appending FROM and WHERE
 * text. Finally it renumbers query positions sequentially and adds web-service or direct-query
 * specifics. Errors are collected as a GenerateQueryException rather than thrown, and a later
 * error replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
  /// <summary>
  /// Holds the query parts, table groups and mappers produced for one mapping record; the lists
  /// grow only during InternalCreateMapper, and the public lists are handed out directly rather
  /// than copied.
  /// </summary>
  public class DataRowMapper
  {
    private readonly DBMapping _mapping;
    private readonly DimensionItemCollection _items;
    /// <summary>
    /// The same TableGroup objects referenced by the QueryParts in _queryTemplates, added in the
    /// same order.
    /// </summary>
    private readonly List<TableGroup> _tableGroups;
    /// <summary>
    /// One entry per group of tables read through one connection; the order defines the global
    /// column numbering used by GetKeyFields, GetGroupIndex and the final IndexInQuery pass.
    /// </summary>
    private readonly List<QueryParts> _queryTemplates;
    /// <summary>
    /// One TableIndexForRowMapper per processed table, appended by ProcessTable in traversal order
    /// (a root, then its joined sources depth-first).
    /// </summary>
    private readonly List<TableIndexForRowMapper> _idealEventBuilderIndex;
    /// <summary>
    /// Every mapper that was registered into a query, plus code-calculated mappers;
    /// FindElementMapper(FieldKey) searches only this list, not the per-alias index.
    /// </summary>
    private readonly List<ElementMapper> _allMappers;
    /// <summary>
    /// Fields needed by code-calculated expressions whose source is on another connection, queued
    /// under that source's alias and emitted by FillMappedFields when that alias is processed.
    /// </summary>
    private readonly Dictionary<string, List<FieldsForExternalRelation>> _extraFieldsForExternalRelation;
    /// <summary>
    /// Per source alias, the mappers built by IndexIdealFields before any query text exists;
    /// ProcessTable reads this to decide which columns each table selects.
    /// </summary>
    private readonly Dictionary<string, IdealIndexDataContainer> _temporaryIdealEventIndex;
    private readonly string _documentName;
    /// <summary>
    /// Equals the item count after IndexIdealFields; FillKeyFields then keeps incrementing it, so
    /// key fields take the positions after all items.
    /// </summary>
    private int _idealFieldsCount;
    /// <summary>
    /// Set only for union records, from the first group's select list; once non-null, ProcessTable
    /// switches to FillMappedFieldsForUnion so later roots follow the same column order.
    /// </summary>
    private List<DimensionItem> _unionSelectOrder;
    private readonly DataRowMapperHelper _helper;
    private IDBMappingDocument _document;
    public Guid DocumentId { get; set; }
    private readonly DataSource _deploySource;

    internal DataRowMapper(IDBMappingDocument mapping, DimensionItemCollection items, IDocumentStorage storage, string documentName, Guid documentId)
    {
      _tableGroups = new List<TableGroup>();
      _queryTemplates = new List<QueryParts>();
      _idealEventBuilderIndex = new List<TableIndexForRowMapper>();
      _allMappers = new List<ElementMapper>();
      _extraFieldsForExternalRelation = new Dictionary<string, List<FieldsForExternalRelation>>();
      _temporaryIdealEventIndex = new Dictionary<string, IdealIndexDataContainer>();
      _document = mapping;
      DocumentId = documentId;
      _mapping = mapping.DBMapping;
      _documentName = documentName;
      _items = items;
      _idealFieldsCount = 0;
      // Deferred so the constant documents are queried only if the helper reads them; ToDictionary
      // throws if two constants share an Id.
      Lazy<Dictionary<Guid, ConstantDocument>> constants = new Lazy<Dictionary<Guid, ConstantDocument>>(() => storage.GetAllDocuments<ConstantDocument>().ToList().ToDictionary(document => document.Id));
      // The deploy data source comes from the solution configuration, which is created when
      // storage has none.
      _deploySource = storage.LoadOrCreateDocument<SolutionConfiguration>().DataSource.Document;
      // The helper gets this mapper back, so it can read the groups and mappers as they are being
      // built.
      _helper = new DataRowMapperHelper(mapping, constants, storage.GetAllDocuments<Parameter>().ToList(), this);
    }

    public IDBMappingDocument Document
    {
      get
      {
        return _document;
      }
    }

    public string DocumentName
    {
      get
      {
        return _documentName;
      }
    }

    public DBMapping Mapping
    {
      get
      {
        return _mapping;
      }
    }

    public DataSource DeploySource
    {
      get
      {
        return _deploySource;
      }
    }

    public DataRowMapperHelper Helper
    {
      get
      {
        return _helper;
      }
    }

    public DimensionItemCollection Items
    {
      get
      {
        return _items;
      }
    }

    public List<TableGroup> TableGroups
    {
      get
      {
        return _tableGroups;
      }
    }

    internal List<TableIndexForRowMapper> IdealEventBuilderIndex
    {
      get
      {
        return _idealEventBuilderIndex;
      }
    }

    internal Dictionary<string, IdealIndexDataContainer> TemporaryIdealEventIndex
    {
      get
      {
        return _temporaryIdealEventIndex;
      }
    }

    /// <summary>
    /// Builds the lookup key from the operand's table alias and field id.
    /// </summary>
    public ElementMapper FindElementMapper(FieldOperand caseValue)
    {
      return FindElementMapper(new FieldKey(caseValue.TableAlias, caseValue.FieldId));
    }

    public ElementMapper FindElementMapper([NotNull] FieldKey key)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      // Linear search returning the first match, or null; mappers that exist only in the per-alias
      // index are not found here.
      return _allMappers.Find(mapper => mapper.Key.Equals(key));
    }

    /// <summary>
    /// Searches the per-alias index by dimension item Id, returning the first hit in dictionary
    /// enumeration order, or null when no alias has a mapper for the item.
    /// </summary>
    public ElementMapper FindElementMapper(DimensionItem item)
    {
      foreach (IdealIndexDataContainer container in TemporaryIdealEventIndex.Values)
      {
        ElementMapper mapper = container.EventIndex.Find(mapper1 => mapper1.Element != null && mapper1.Element.Id.Equals(item.Id));
        if (mapper != null)
        {
          return mapper;
        }
      }

      return null;
    }

    public TableGroup FindTableGroup(TableGroupKey tableGroupKey)
    {
      return TableGroup.FindGroupByKey(_tableGroups, tableGroupKey);
    }

    public List<QueryParts> QueryTemplates
    {
      get
      {
        return _queryTemplates;
      }
    }

    /// <summary>
    /// Sums the select-list field counts of all parts; for parts holding 3 and 4 fields the result
    /// is 7.
    /// </summary>
    public int RealFeldsCount
    {
      get
      {
        int part = 0;
        foreach (QueryParts queryPart in QueryTemplates)
        {
          part += queryPart.Group.SelectListFieldsCount;
        }

        return part;
      }
    }

    public int IdealFieldsCount
    {
      get
      {
        return _idealFieldsCount;
      }

      set
      {
        _idealFieldsCount = value;
      }
    }

    /// <summary>
    /// Lazily yields key-field positions in global numbering: with parts of 3 and 4 fields, a key
    /// at local 1 in part 0 gives 1, and a key at local 0 in part 1 gives 3.
    /// </summary>
    public IEnumerable<int> GetKeyFields()
    {
      int globalFieldIndex = 0;
      foreach (QueryParts queryPart in QueryTemplates)
      {
        foreach (int index in queryPart.Group.GetSelectFieldsIndexes(ESelectListFieldType.Key))
        {
          yield return globalFieldIndex + index;
        }

        globalFieldIndex += queryPart.Group.SelectListFieldsCount;
      }
    }

    /// <summary>
    /// Inverse of the global numbering. With part sizes 3 and 4, global index 5 falls in [3,7), so
    /// the result is group 1 with localIndex 2; an index outside every range returns -1 with
    /// localIndex -1.
    /// </summary>
    public int GetGroupIndex(int globalFieldIndex, out int localIndex)
    {
      int currentIndex = 0;
      for (int groupIndex = 0; groupIndex < QueryTemplates.Count; groupIndex++)
      {
        QueryParts tableGroup = QueryTemplates[groupIndex];
        int nextIndex = currentIndex + tableGroup.Group.SelectListFieldsCount;
        if (globalFieldIndex >= currentIndex && globalFieldIndex < nextIndex)
        {
          localIndex = globalFieldIndex - currentIndex;
          return groupIndex;
        }

        currentIndex = nextIndex;
      }

      localIndex = -1;
      return -1;
    }

    public int GetRealFieldIdx(ElementMapper realFieldPath)
    {
      // After InternalCreateMapper this is the field's sequential position across all parts, or,
      // for code-calculated mappers, their record index.
      return realFieldPath.IndexInQuery;
    }

    /// <summary>
    /// Throws the collected query error, if any, so callers never get a partly built mapper.
    /// </summary>
    public static DataRowMapper Create(IDBMappingDocument definition, DimensionItemCollection items, IDocumentStorage storage, string documentName, Guid documentId, bool directQuery)
    {
      GenerateQueryException ex;
      var dataRowMapper = Create(definition, items, storage, out ex, documentName, documentId, directQuery);
      if (ex != null)
      {
        throw ex;
      }

      return dataRowMapper;
    }

    /// <summary>
    /// Returns the mapper even when exception is set, leaving the caller to decide whether a
    /// partial mapper is usable.
    /// </summary>
    public static DataRowMapper Create(IDBMappingDocument definition, DimensionItemCollection items, IDocumentStorage storage, out GenerateQueryException exception, string documentName, Guid documentId, bool directQuery)
    {
      DataRowMapper mapper = new DataRowMapper(definition, items, storage, documentName, documentId);
      mapper.InternalCreateMapper(out exception);
      return mapper;
    }

    protected void InternalCreateMapper(out GenerateQueryException exception)
    {
      exception = null;
      // Must run first: ProcessTable, called from BuildTableGroups, reads the per-alias mappers it
      // builds.
      IndexIdealFields();
      QueryParts firstPart = null;
      // Running parameter counter shared by all roots' WHERE parts in the union case, so numbering
      // continues across branches instead of restarting.
      int i = 0;
      foreach (DBMappingSourceBase record in _mapping.RootSources)
      {
        DataSource dataSource = GetDataSource(record);
        TableGroup group = new TableGroup(dataSource);
        QueryParts queryParts = new QueryParts(group);
        queryParts.ConnectionId = dataSource.Id;
        _queryTemplates.Add(queryParts);
        _tableGroups.Add(queryParts.Group);
        int parametersCount = 0;
        // The ?? keeps an error from an earlier root when this root built without error.
        exception = BuildTableGroups(queryParts, null, record, dataSource.Id, ref parametersCount, firstPart) ?? exception;
        // Computed after the first root is built and always taken from TableGroups[0], so the
        // first root uses FillMappedFields and every later root is aligned to the first one's
        // column order.
        if (_mapping.IsUnionRecord())
        {
          _unionSelectOrder = TableGroups[0].SelectListFields.FindAll(item => item.IdealItem is IDBName).ToList().Select(field => field.IdealItem).Cast<DimensionItem>().ToList();
        }

        // Set once, to the part holding the first root's table; later roots build their WHERE
        // against this part.
        if (firstPart == null)
        {
          firstPart = _queryTemplates.Find(parts => parts.Group.HasTable(record.AliasOrName));
        }

        GenerateQueryException ex;
        // With several roots, the WHERE text is built against firstPart with the shared counter; a
        // single root uses its own part's parameter count.
        if (_mapping.RootSources.Count > 1)
        {
          ex = AppendWhereForUnion(_mapping, record, this, firstPart, ref i);
        }
        else
        {
          ex = AppendWhere(_mapping, record, this);
        }

        if (ex != null)
        {
          exception = ex;
        }
      }

      // Overwrites the provisional positions from GetInQueryIndex: parts with 2 and 3 selected
      // mappers get 0,1 and 2,3,4, in SelectedFields order.
      int onQueryIndex = 0;
      foreach (var part in QueryTemplates)
      {
        foreach (var path in part.SelectedFields)
        {
          path.IndexInQuery = onQueryIndex++;
        }

        // For a web-service group, the SELECT text is replaced by a call of the form name(p1, p2);
        // listing only the fields marked as In parameters.
        if (part.Group.NamedConnectionInfo.IsWS)
        {
          part.SelectPart.Clear();

          List<string> parameters = new List<string>();
          IDBTable webDocument = ((IDBTable)part.Group.RootTable.SourceDocument.Document);
          foreach (IDBField field in webDocument.Fields)
          {
            var wsField = field as IWSItem;
            if (wsField != null && wsField.ParameterType == EWSParameterType.In)
            {
              parameters.Add(field.DBName);
            }
          }

          part.SelectPart.AppendFormat("{0}({1});", webDocument.DBName, string.Join(", ", parameters));
        }

        // Direct-query selects gain two trailing columns: a <BATCHID> placeholder and a validity
        // flag, written as the string 'false' for Teradata and 0 otherwise.
        if (_helper.IsDirectQuery())
        {
          ConnectionInformation connection = part.Group.NamedConnectionInfo.Connection;
          ExternalQueryTemplate queryTemplate = DBManager.GetQueryTemplate(connection.DatabaseTypeName);
          part.SelectPart.AppendLine(string.Format("\t,<BATCHID> as {0} ", queryTemplate.GetFormattedCreateFieldName(new ExternalQueryTemplateValue("__BatchId", string.Empty, string.Empty, connection))));

          EDatabaseType type = connection.DatabaseType;
          string value = type == EDatabaseType.Teradata ? "'false'" : "0";
          part.SelectPart.AppendLine(string.Format("\t,{0} as {1}", value, queryTemplate.GetFormattedCreateFieldName(new ExternalQueryTemplateValue("__IsValidValue", string.Empty, string.Empty, connection))));
        }
      }
    }

    /// <summary>
    /// Appends WHERE text for a table, then for each joined source recursively, all into the part
    /// that contains the table; the parameter count starts from that part's current parameters.
    /// </summary>
    private GenerateQueryException AppendWhere(DBMapping definition, DBMappingSourceBase table, DataRowMapper mapper)
    {
      GenerateQueryException ex = null;
      try
      {
        QueryParts queryParts = mapper._queryTemplates.Find(parts => parts.Group.HasTable(table.AliasOrName));
        int parametersCount = queryParts.Parameters.Count;
        _helper.AppendWherePart(queryParts, table, queryParts, ref parametersCount, definition);
        foreach (DBMappingSourceBase sourceBase in table.JoinedSources)
        {
          GenerateQueryException generateWhereException = AppendWhere(definition, sourceBase, mapper);
          if (generateWhereException != null)
          {
            ex = generateWhereException;
          }
        }
      }
      catch (Exception exc)
      {
        // Any exception while building, including one from the helper, is wrapped rather than
        // thrown, and a later error replaces an earlier one.
        ex = new GenerateWherePartException(exc);
      }

      return ex;
    }

    /// <summary>
    /// Union variant: every table in every root writes against firstPart and advances the same
    /// counter i, so all branches share one parameter sequence.
    /// </summary>
    private GenerateQueryException AppendWhereForUnion(DBMapping definition, DBMappingSourceBase table, DataRowMapper mapper, QueryParts firstPart, ref int i)
    {
      GenerateQueryException ex = null;
      try
      {
        QueryParts queryParts = mapper._queryTemplates.Find(parts => parts.Group.HasTable(table.AliasOrName));
        _helper.AppendWherePart(queryParts, table, firstPart, ref i, definition);
        foreach (DBMappingSourceBase sourceBase in table.JoinedSources)
        {
          GenerateQueryException generateWhereException = AppendWhereForUnion(definition, sourceBase, mapper, firstPart, ref i);
          if (generateWhereException != null)
          {
            ex = generateWhereException;
          }
        }
      }
      catch (Exception exc)
      {
        ex = new GenerateWherePartException(exc);
      }

      return ex;
    }

    /// <summary>
    /// Recursively assigns a table and its joined sources to query parts, registers their fields,
    /// and appends FROM text; returns the last error met in this subtree.
    /// </summary>
    private GenerateQueryException BuildTableGroups(QueryParts queryParts, DBMappingSourceBase parentTable, DBMappingSourceBase table, Guid namedConnectionInfoId, ref int parametersCount, QueryParts firstPart)
    {
      GenerateQueryException ex = null;
      DataSource tableDataSource = GetDataSource(table);
      // Direct query keeps every table in one part; otherwise a table joins the current part only
      // when its data source Id matches the connection passed in.
      bool ofTheSameConnection = Helper.IsDirectQuery() || tableDataSource.Id == namedConnectionInfoId;
      if (!ofTheSameConnection)
      {
        // Switching connection starts a new part and group whose ParentTable links back to the
        // joining table.
        queryParts = new QueryParts(new TableGroup(tableDataSource));
        _queryTemplates.Add(queryParts);
        _tableGroups.Add(queryParts.Group);
        queryParts.Group.ParentTable = parentTable;
        queryParts.ConnectionId = queryParts.Group.NamedConnectionInfo.Id;
      }

      // A null firstPart means this table's own part becomes the reference for its FROM text.
      if (firstPart == null)
      {
        firstPart = queryParts;
      }

      queryParts.Group.Tables.Add(table);
      _helper.AppendExternalConstraints(queryParts);
      // Only a child on another connection needs values from the parent part, taken from its join
      // condition.
      if (parentTable != null && !ofTheSameConnection)
      {
        FillExternalConstraintsParameters(QueryTemplates, queryParts, queryParts.Group.RootTable);
      }

      try
      {
        // A field-registration error is recorded, but the FROM part is still attempted.
        ProcessTable(table, parentTable, queryParts, queryParts.Group.NamedConnectionInfo.Connection);
      }
      catch (GenerateQueryException innerEx)
      {
        ex = innerEx;
      }

      try
      {
        // The parent is passed only for a same-connection join; a table starting a new part is
        // emitted without a parent to join to.
        _helper.AppendFromPart(table, ofTheSameConnection ? parentTable : null, queryParts, ref parametersCount, firstPart);
      }
      catch (Exception e)
      {
        ex = new GenerateFromPartException(e);
      }

      // Becomes true once the table has any joined source; only for a leaf table whose group holds
      // just this table is ParentTable set below.
      bool empty = false;

      foreach (DBMappingSourceBase sourceBase in table.JoinedSources)
      {
        empty = true;
        GenerateQueryException generateQueryException;
        if (_mapping.RootSources.Count > 1)
        {
          // With several roots, firstPart is passed down so all FROM text refers to one reference
          // part; with a single root each child receives null and uses its own part.
          generateQueryException = BuildTableGroups(queryParts, table, sourceBase, ofTheSameConnection ? tableDataSource.Id : namedConnectionInfoId, ref parametersCount, firstPart);
        }
        else
        {
          generateQueryException = BuildTableGroups(queryParts, table, sourceBase, ofTheSameConnection ? tableDataSource.Id : namedConnectionInfoId, ref parametersCount, null);
        }

        if (generateQueryException != null)
        {
          ex = generateQueryException;
        }
      }

      if (!empty)
      {
        if (queryParts.Group.Tables.Count == 1)
        {
          queryParts.Group.ParentTable = parentTable;
        }
      }

      return ex;
    }

    /// <summary>
    /// Walks the join condition of the new group's root table; each referenced field is resolved to
    /// (field, table, source) and located in the part containing that source.
    /// </summary>
    private void FillExternalConstraintsParameters(List<QueryParts> parentPart, QueryParts part, DBMappingSourceBase constraint)
    {
      if (parentPart != null && constraint != null && constraint.JoinCondition != null)
      {
        StatementVisitor visitor = new StatementVisitor
        {
          EventOperandAction = eventFieldOperand =>
          {
            var findField = _mapping.FindField(eventFieldOperand.TableAlias, eventFieldOperand.FieldId);
            QueryParts queryParts = parentPart.Find(parts => parts.Group.Tables.Contains(findField.Item3));
            FieldKey constraintKey = new FieldKey(findField.Item3.AliasOrName, findField.Item1.Id);
            SelectListField constraintField = SelectListField.CreateExternalConstraintField(findField.Item1, findField.Item2, constraintKey, findField.Item3);

            // If the referenced part does not hold the new group's parent table, the field is kept
            // as an external key of the new group.
            if (!queryParts.Group.Tables.Contains(part.Group.ParentTable))
            {
              part.Group.RegisterExternalKey(constraintField);
            }
            else
            {
              // Otherwise the field is selected in the parent's part, reusing an existing mapper
              // when one is registered, and linked to the new group as a parent-group field.
              ElementMapper mapper = FindElementMapper(constraintKey);
              if (mapper == null)
              {
                mapper = new ElementMapper(constraintKey);
                mapper.RealElement = findField.Item1;
                mapper.RealTable = findField.Item2;
                AppendMapper(mapper, findField.Item3.AliasOrName);
              }

              RegisterField(queryParts, findField.Item2, constraintField, mapper);
              part.Group.RegisterParentGroupField(mapper);
            }
          },
        };
        visitor.Visit(constraint.JoinCondition);
      }
    }

    /// <summary>
    /// Sums select-list counts up to and including the part whose root alias matches; with counts 3
    /// and 4, the second part gives 7. If no root matches, the total of all parts is returned.
    /// </summary>
    private int GetInQueryIndex(QueryParts part)
    {
      var result = 0;
      foreach (var queryParts in _queryTemplates)
      {
        result += queryParts.Group.SelectListFieldsCount;
        if (queryParts.Group.RootTable.AliasOrName.Equals(part.Group.RootTable.AliasOrName))
        {
          return result;
        }
      }

      return result;
    }

    /// <summary>
    /// Order matters: the provisional index is taken before the select field is added, the path is
    /// recorded once in AllFieldPaths, SQL is emitted, and the mapper is appended to
    /// SelectedFields, which sets its final position.
    /// </summary>
    protected virtual void RegisterField(QueryParts parts, IDBTable table, SelectListField selectField, ElementMapper mapper, bool addAlias = false)
    {
      mapper.IndexInQuery = GetInQueryIndex(parts);
      _allMappers.Add(mapper);
      parts.Group.RegisterSelectField(selectField);

      if (!parts.AllFieldPaths.Contains(selectField.Key))
      {
        parts.AllFieldPaths.Add(selectField.Key);
      }

      // A select field that carries a derived field is written as an expression, otherwise as a
      // plain column of the table.
      if (selectField.DerrivedField != null)
      {
        _helper.AddDerivedFieldRepresentation(parts.Group.NamedConnectionInfo.Connection, parts.SelectPart, selectField.DerrivedField, selectField.Comment, selectField.DerrivedField.ValueType, false);
      }
      else
      {
        _helper.AddFieldRepresentation(parts.Group.NamedConnectionInfo.Connection, parts.SelectPart, table, selectField.Field.DBName, selectField.Comment, selectField.SourceBase, addAlias);
      }

      parts.SelectedFields.Add(mapper);
    }

    /// <summary>
    /// Mapped fields always ask for an alias in the SQL text, unlike key fields registered directly
    /// through RegisterField.
    /// </summary>
    protected virtual void RegisterMappedField(QueryParts parts, IDBTable table, IDBField field, ElementMapper mapper, FieldKey key, DBMappingSourceBase baseDocument)
    {
      SelectListField selectField = SelectListField.CreateMappedField(field, mapper.Element, table, key, baseDocument);
      RegisterField(parts, table, selectField, mapper, true);
    }

    /// <summary>
    /// Derived fields emit their transformation expression under the element's DBName; unlike
    /// RegisterField, they add nothing to AllFieldPaths.
    /// </summary>
    protected virtual void RegisterDerivedField(QueryParts parts, DerivedField statement, ElementMapper mapper, IDBTable table, FieldKey key, DBMappingSourceBase baseDocument)
    {
      mapper.IndexInQuery = GetInQueryIndex(parts);
      _allMappers.Add(mapper);

      SelectListField selectListField = SelectListField.CreateExpressionField(mapper.Element, statement, table, key, baseDocument);
      parts.Group.RegisterSelectField(selectListField);

      ConnectionInformation connectionInfo = parts.Group.NamedConnectionInfo.Connection;
      var isDirectQuery = Helper.IsDirectQuery();
      _helper.AddDerivedFieldRepresentation(connectionInfo, parts.SelectPart, statement.TransformationExpression, mapper.Element.DBName, statement.ValueType, isDirectQuery);
      parts.SelectedFields.Add(mapper);
    }

    /// <summary>
    /// Keeps a column position for an item this source does not map: a select field with an empty
    /// key is emitted as an empty value, so union branches stay column-aligned.
    /// </summary>
    protected virtual void RegisterEmptyField(QueryParts parts, ElementMapper mapper)
    {
      mapper.IndexInQuery = GetInQueryIndex(parts);
      _allMappers.Add(mapper);
      SelectListField selectField = SelectListField.CreateMappedField(null, mapper.Element, null, new FieldKey(null, null), null);
      parts.Group.RegisterSelectField(selectField);
      bool isDirectQuery = Helper.IsDirectQuery();
      ConnectionInformation connectionInfo = parts.Group.NamedConnectionInfo.Connection;

      _helper.AddEmptyFieldRepresentation(connectionInfo.DatabaseTypeName, parts.SelectPart, mapper.Element.DBName, isDirectQuery, connectionInfo, true);
      parts.SelectedFields.Add(mapper);
    }

    /// <summary>
    /// Key field ids that are absent from the source table are skipped; each one found is selected
    /// and recorded at the next ideal position, so with 5 items the first key gets 5.
    /// </summary>
    protected void FillKeyFields(DBMappingSourceBase tableElement, TableIndexForRowMapper index, QueryParts queryParts)
    {
      foreach (var field in tableElement.KeyFields)
      {
        var db = (IDBTable)tableElement.SourceDocument.Document;
        var dbField = db.Fields.ToList().Find(dbField1 => dbField1.Id.Equals(field));
        if (dbField != null)
        {
          var key = new FieldKey(tableElement.AliasOrName, dbField.Id);
          var selectField = SelectListField.CreateKeyField(dbField, db, key, tableElement);
          var mapper = new ElementMapper(key);

          RegisterField(queryParts, db, selectField, mapper);
          index.KeyIndex.Add(_idealFieldsCount++);
        }
      }
    }

    /// <summary>
    /// For a root table, collects the mappers of the root and of every source below it and adds
    /// them in _unionSelectOrder order, so each union branch lists its columns like the first; for
    /// joined tables nothing is added here.
    /// </summary>
    private void FillMappedFieldsForUnion(DBMappingSourceBase elements, DBMappingSourceBase parentTable, TableIndexForRowMapper mapper, QueryParts queryParts)
    {
      if (parentTable != null)
      {
      }
      else
      {
        List<DBMappingSourceBase> bases = elements.JoinedSources.TreeAsEnumerable(@base => @base.JoinedSources).ToList();
        bases.Add(elements);
        List<Tuple<ElementMapper, DBMappingSourceBase>> temporaryIndex = new List<Tuple<ElementMapper, DBMappingSourceBase>>();
        foreach (DBMappingSourceBase mappingSourceBase in bases)
        {
          IdealIndexDataContainer temporaryIdealEventIndex;
          if (_temporaryIdealEventIndex.TryGetValue(mappingSourceBase.AliasOrName, out temporaryIdealEventIndex))
          {
            foreach (ElementMapper eventIndex in temporaryIdealEventIndex.EventIndex)
            {
              temporaryIndex.Add(new Tuple<ElementMapper, DBMappingSourceBase>(eventIndex, mappingSourceBase));
            }
          }
        }

        foreach (var item in _unionSelectOrder)
        {
          // Takes the first mapper for the item across the tree; items with no entry are skipped,
          // while roots lacking a mapping hold an empty mapper from IndexIdealFields and emit an
          // empty column.
          var elementMapper = temporaryIndex.Find(mapper1 => mapper1.Item1.Element != null && mapper1.Item1.Element.Equals(item));
          if (elementMapper != null)
          {
            AddField(elementMapper.Item2, queryParts, elementMapper.Item1, mapper);
          }
        }
      }
    }

    /// <summary>
    /// Adds this alias's mappers in index order, then any fields queued by other tables'
    /// code-calculated expressions; a queue filled after this alias is processed is not read here.
    /// </summary>
    protected void FillMappedFields(DBMappingSourceBase elements, TableIndexForRowMapper mapper, QueryParts queryParts)
    {
      IdealIndexDataContainer temporaryIdealEventIndex;
      if (_temporaryIdealEventIndex.TryGetValue(elements.AliasOrName, out temporaryIdealEventIndex))
      {
        foreach (ElementMapper elementMapper in temporaryIdealEventIndex.EventIndex)
        {
          AddField(elements, queryParts, elementMapper, mapper);
        }
      }

      List<FieldsForExternalRelation> externalRelations;
      if (_extraFieldsForExternalRelation.TryGetValue(elements.AliasOrName, out externalRelations))
      {
        foreach (FieldsForExternalRelation relation in externalRelations)
        {
          RegisterMappedField(queryParts, relation.Table, relation.Field, relation.Mapper, relation.Mapper.Key, relation.Base);
        }
      }
    }

    private void AddField(DBMappingSourceBase elements, QueryParts queryParts, ElementMapper elementMapper, TableIndexForRowMapper currentMapper)
    {
      // Unmapped mappers with an item become empty columns; mappers without an item add nothing.
      if (elementMapper.HasMapping)
      {
        IDBField field = elementMapper.RealElement;
        IDBTable table = elementMapper.RealTable;
        // A field transformation replaces the real element with a derived field that wraps the
        // column in the named SQL function (spaces in the name become underscores), and records it
        // in the helper once per key.
        if (elements.Transformations.Contains(field.Id))
        {
          FieldTransformation transformation = elements.Transformations[field.Id];
          var queryTemplate = DBManager.GetQueryTemplate(elements.GetDataSource().Connection.DatabaseTypeName);

          var sqlFunctionOperand = new SQLFunctionOperand(queryTemplate.FunctionDefinitions, transformation.Function.Replace(" ", "_"));
          sqlFunctionOperand.AddArgumentsStatements(new FieldOperand { TableAlias = elements.AliasOrName, Name = field.Id, FieldId = field.Id });

          elementMapper.Statement = new MathExpression(sqlFunctionOperand);

          elementMapper.RealElement = new DerivedField(elementMapper.Statement, sqlFunctionOperand.ValueType)
          {
            Name = elementMapper.RealElement.Id,
            DBName = elementMapper.RealElement.Id,
            InternalCalculation = false
          };

          field = elementMapper.RealElement;

          if (!_helper.Transformations.ContainsKey(elementMapper.Key))
          {
            _helper.Transformations.Add(elementMapper.Key, new Pair<DerivedField, EFunctionType>((DerivedField)field, queryTemplate.FunctionDefinitions[transformation.Function.Replace(" ", "_")].FunctionType));
          }
        }

        // Derived fields computed in SQL are registered as expressions; those computed in code
        // select their source column instead.
        if (elementMapper.Statement != null)
        {
          DerivedField item = (DerivedField)field;
          ProcessStatement(item, queryParts, elements);
          if (!elementMapper.CalculateInCode)
          {
            RegisterDerivedField(queryParts, item, elementMapper, table, elementMapper.Key, elements);
          }
          else
          {
            var visitor = new StatementVisitor
            {
              EventOperandAction = operand =>
              {
                var findField = _mapping.FindField(operand.TableAlias, operand.FieldId);
                if (findField.Item3 != null)
                {
                  if (findField.Item1.Id.Equals(field.Id))
                  {
                    // Only an operand resolving to a field with the current field's Id is handled:
                    // its unmapped mapper is selected here when both sources share a data source,
                    // or queued for the other source's table; the return ends only this operand's
                    // action.
                    ElementMapper mapper = _allMappers.Find(mapper1 => mapper1.Key.Equals(new FieldKey(operand.TableAlias, operand.FieldId)) && !mapper1.HasMapping);
                    if (IsTableFromOneConnection(elements, findField.Item3))
                    {
                      RegisterMappedField(queryParts, findField.Item2, findField.Item1, mapper, mapper.Key, findField.Item3);
                    }
                    else
                    {
                      if (!_extraFieldsForExternalRelation.ContainsKey(findField.Item3.AliasOrName))
                      {
                        _extraFieldsForExternalRelation.Add(findField.Item3.AliasOrName, new List<FieldsForExternalRelation>());
                      }

                      _extraFieldsForExternalRelation[findField.Item3.AliasOrName].Add(new FieldsForExternalRelation(findField.Item1, findField.Item2, findField.Item3, mapper));
                    }

                    return;
                  }
                }
              }
            };
            visitor.Visit(elementMapper.Statement);
            // A code-calculated value does not come from a query column, so its position is the
            // record index.
            elementMapper.IndexInQuery = elementMapper.IndexInRecord;
            _allMappers.Add(elementMapper);
          }
        }
        else
        {
          RegisterMappedField(queryParts, table, field, elementMapper, elementMapper.Key, elements);
        }
      }
      else
      {
        if (elementMapper.Element != null)
        {
          RegisterEmptyField(queryParts, elementMapper);
        }
      }

      ElementMapper currentElementMapper = elementMapper;
      // A mapped field is added to the table index unless one with the same IndexInQuery is
      // already there; code-calculated fields are always added.
      if (currentElementMapper.HasMapping && (!currentMapper.Fields.Exists(m => MappersPointToTheSameElement(m, currentElementMapper)) || currentElementMapper.CalculateInCode))
      {
        currentMapper.Fields.Add(elementMapper);
      }
    }

    private bool IsTableFromOneConnection(DBMappingSourceBase baseSource, DBMappingSourceBase child)
    {
      // Compares the two sources' data sources with Equals, not by Id.
      return baseSource.GetDataSource().Equals(child.GetDataSource());
    }

    internal void ProcessStatement(DerivedField item, QueryParts queryParts, DBMappingSourceBase elements)
    {
      BaseStatement calculateExpression = null;
      // Sources with no derived field, or with one computed in code, contribute nothing; otherwise
      // the expression is classified for the part.
      if (item != null && !item.InternalCalculation)
      {
        calculateExpression = item.TransformationExpression;
        ExternalQueryTemplate db = DBManager.GetQueryTemplate(queryParts.Group.NamedConnectionInfo.Connection.DatabaseTypeName);
        if (!_helper.IsAggregativeStatement(db, calculateExpression))
        {
          // A non-aggregative expression records its own path; an aggregative one marks the part
          // as aggregating and adds its non-aggregated field paths to AllFieldPaths once each.
          queryParts.NonAggregativeStatementPaths.Add(new FieldKey(elements.AliasOrName, item.Name));
        }
        else
        {
          queryParts.HasAggregateFunction = true;
          List<FieldKey> nonAggregativeFieldPaths = item.GetNonAggregativeFields(db);
          foreach (FieldKey nonAggregativeFieldPath in nonAggregativeFieldPaths)
          {
            if (!queryParts.AllFieldPaths.Contains(nonAggregativeFieldPath))
            {
              queryParts.AllFieldPaths.Add(nonAggregativeFieldPath);
            }
          }
        }

        // Aggregative paths are appended without duplicate checks.
        queryParts.AggregativeFieldPaths.AddRange(item.GetAggregativeFields(db));
      }
    }

    private static bool MappersPointToTheSameElement(ElementMapper mapper1, ElementMapper mapper2)
    {
      // Two mappers count as the same element when their query positions match, whatever their
      // keys.
      return mapper1.IndexInQuery == mapper2.IndexInQuery;
    }

    protected virtual void UpdateKeyField(TableIndexForRowMapper currentMapper)
    {
      // Only a virtual table takes its key from its mapped fields' query positions.
      if (currentMapper.Virtual)
      {
        foreach (ElementMapper field in currentMapper.Fields)
        {
          if (field.HasMapping)
          {
            currentMapper.KeyIndex.Add(field.IndexInQuery);
          }
        }
      }
    }

    /// <summary>
    /// Returns the same list as IdealEventBuilderIndex.
    /// </summary>
    public List<TableIndexForRowMapper> RealEventBuilderIndex
    {
      get
      {
        return _idealEventBuilderIndex;
      }
    }

    protected void ProcessTable(DBMappingSourceBase table, DBMappingSourceBase parentTable, QueryParts query, ConnectionInformation connectionInfo)
    {
      // The index entry is added before any field, so _idealEventBuilderIndex follows traversal
      // order; mapped fields are selected before key fields.
      ERelationContentType relType = GetRelationType(table, parentTable);
      TableIndexForRowMapper registerTableAlias = new TableIndexForRowMapper(connectionInfo, relType, GetJoinType(table, parentTable), table.SourceDocument.Id, table, parentTable);
      _idealEventBuilderIndex.Add(registerTableAlias);

      if (_unionSelectOrder != null)
      {
        FillMappedFieldsForUnion(table, parentTable, registerTableAlias, query);
      }
      else
      {
        FillMappedFields(table, registerTableAlias, query);
      }

      FillKeyFields(table, registerTableAlias, query);
    }

    protected ERelationContentType GetRelationType(DBMappingSourceBase table, DBMappingSourceBase parentTable)
    {
      // A root table has no relation (None) and is treated as an inner join.
      if (parentTable == null)
      {
        return ERelationContentType.None;
      }

      return table.RelationType;
    }

    protected EJoinType GetJoinType(DBMappingSourceBase table, DBMappingSourceBase parentTable)
    {
      if (parentTable == null)
      {
        return EJoinType.Inner;
      }

      return (EJoinType)table.JoiningType;
    }

    /// <summary>
    /// For each item, in record order, creates one mapper per mapped (field, table, source) tuple
    /// with IndexInRecord set to the item's position; derived fields also get mappers for their
    /// operands.
    /// </summary>
    private void IndexIdealFields()
    {
      for (int index = 0; index < _items.Count; index++)
      {
        DimensionItem item = _items[index];
        List<Tuple<IDBField, IDBTable, DBMappingSourceBase>> fields = _mapping.FindMappedElement(item);
        List<string> rootHasField = new List<string>();
        foreach (Tuple<IDBField, IDBTable, DBMappingSourceBase> field in fields)
        {
          var elementMapper = new ElementMapper(new FieldKey(field.Item3.AliasOrName, field.Item1.Id)) { Element = item, IndexInRecord = index, RealElement = field.Item1, RealTable = field.Item2 };
          string currentRoot = FindRoot(field.Item3.AliasOrName);
          rootHasField.Add(currentRoot);
          DerivedField derrivedField = field.Item1 as DerivedField;
          if (derrivedField != null)
          {
            ProcessField(index, elementMapper, derrivedField, field.Item3.AliasOrName);
          }
          else
            AppendMapper(elementMapper, field.Item3.AliasOrName);
        }

        // Each root with no mapping for the item gets an empty mapper keyed (root alias, null); if
        // item 2 is mapped only under root A of roots A and B, B receives an empty mapper for it.
        foreach (var sourceBase in _mapping.RootSources)
        {
          if (!rootHasField.Contains(sourceBase.AliasOrName))
          {
            var elementMapper = new ElementMapper(new FieldKey(sourceBase.AliasOrName, null)) { Element = item, IndexInRecord = index };
            AppendMapper(elementMapper, sourceBase.AliasOrName);
          }
        }

        _idealFieldsCount++;
      }
    }

    /// <summary>
    /// Returns the root whose alias matches, or whose joined-source tree contains the alias; an
    /// alias outside every tree throws ApplicationException.
    /// </summary>
    private string FindRoot(string aliasOrName)
    {
      foreach (DBMappingSourceBase sourceBase in _mapping.RootSources)
      {
        if (sourceBase.AliasOrName.Equals(aliasOrName))
        {
          return sourceBase.AliasOrName;
        }

        List<DBMappingSourceBase> dbMappingSourceBases = sourceBase.JoinedSources.TreeAsEnumerable(@base => @base.JoinedSources).ToList();
        DBMappingSourceBase finded = dbMappingSourceBases.Find(@base => @base.AliasOrName.Equals(aliasOrName));

        if (finded != null)
        {
          return sourceBase.AliasOrName;
        }
      }

      throw new ApplicationException("Root not found");
    }

    /// <summary>
    /// The operands are indexed first, then the derived field's own mapper is stored under its
    /// alias with its expression and code-calculation flag.
    /// </summary>
    private void ProcessField(int path, ElementMapper mapper, DerivedField field, string alias)
    {
      ProcessExpression(path, mapper, field);
      mapper.Statement = field.TransformationExpression;
      mapper.CalculateInCode = field.InternalCalculation;
      AppendMapper(mapper, alias);
    }

    /// <summary>
    /// Recurses into operands that are themselves code-calculated derived fields; unresolvable
    /// operands are skipped, and every other operand gets a mapper under its own alias. Returns
    /// whether any mapper was added.
    /// </summary>
    private bool ProcessExpression(int path, ElementMapper mapper, DerivedField field)
    {
      bool addField = false;
      new StatementVisitor
      {
        EventOperandAction = eventFieldOperand =>
        {
          var findField = _mapping.FindField(eventFieldOperand.TableAlias, eventFieldOperand.FieldId);
          if (findField.Item1 == null || findField.Item2 == null)
          {
            return;
          }

          DerivedField derivedField = findField.Item1 as DerivedField;
          if (derivedField != null && derivedField.InternalCalculation)
          {
            bool nestedFieldAdded = ProcessExpression(path, mapper, derivedField);
            addField = addField || nestedFieldAdded;
          }
          else
          {
            var elementMapper = new ElementMapper(new FieldKey(findField.Item3.AliasOrName, findField.Item1.Id));
            elementMapper.IndexInRecord = path;
            elementMapper.IndexInQuery = mapper.IndexInQuery;
            elementMapper.RealElement = findField.Item1;
            elementMapper.RealTable = findField.Item2;
            elementMapper.FieldForCodeGeneration = field.InternalCalculation;

            AppendMapper(elementMapper, findField.Item3.AliasOrName);
            addField = true;
          }
        }
      }.Visit(field.TransformationExpression);
      return addField;
    }

    private void AppendMapper(ElementMapper elementMapper, string alias)
    {
      if (!_temporaryIdealEventIndex.ContainsKey(alias))
      {
        _temporaryIdealEventIndex.Add(alias, new IdealIndexDataContainer());
      }

      // Date-time items take the time shift and event-time-only flag from the data source of the
      // alias's mapping source.
      if (elementMapper.Element != null && elementMapper.Element.Type == ETypeKind.DateTime)
      {
        var source = _mapping.FindMappingSourceById(alias).GetDataSource();
        elementMapper.TimeZone = source.TimeShift;
        elementMapper.ConvertOnlyEventTime = source.ConvertOnlyEventTime;
      }

      IdealIndexDataContainer eventIndex = _temporaryIdealEventIndex[alias];
      // A mapper equal to one already listed is still added when no listed mapper has the same
      // RealElement; object.Equals makes two null elements match.
      if (!eventIndex.EventIndex.Contains(elementMapper))
      {
        eventIndex.EventIndex.Add(elementMapper);
      }
      else
      {
        var sameElementMapper = eventIndex.EventIndex.Find(mapper => object.Equals(mapper.RealElement, elementMapper.RealElement));
        if (sameElementMapper == null)
        {
          eventIndex.EventIndex.Add(elementMapper);
        }
      }
    }

    /// <summary>
    /// Per-alias list of mappers filled by AppendMapper and read by FillMappedFields and
    /// FillMappedFieldsForUnion.
    /// </summary>
    internal class IdealIndexDataContainer
    {
      public List<ElementMapper> EventIndex
      {
        get
        {
          return _eventIndex;
        }
      }

      private readonly List<ElementMapper> _eventIndex = new List<ElementMapper>();
    }

    public static DataRowMapper Create(IDBMappingDocument record, IDocumentStorage storage)
    {
      // Uses the record's own items, name and id, with IsInsertSelectQuery as the direct-query
      // flag.
      return Create(record, record.Items, storage, record.Name, record.Id, record.IsInsertSelectQuery);
    }

    /// <summary>
    /// The mapper built for one connection of the record's base data source (a source with
    /// several connections is loaded through each in turn): the base source's tables are read
    /// through that connection; null keeps the source's own. Source documents listed in tables
    /// are read from their on-demand tables.
    /// </summary>
    public static DataRowMapper Create(IDBMappingDocument record, IDocumentStorage storage, ConnectionInformation connection, IOnDemandTables tables = null)
    {
      DataRowMapper mapper = new DataRowMapper(record, record.Items, storage, record.Name, record.Id);
      // Both values must be set before InternalCreateMapper, because GetDataSource reads
      // _connection while the groups are built.
      mapper._connection = connection;
      mapper.OnDemandTables = tables;
      GenerateQueryException exception;
      mapper.InternalCreateMapper(out exception);
      if (exception != null)
      {
        throw exception;
      }

      return mapper;
    }

    public static DataRowMapper Create(IDBMappingDocument record, IDocumentStorage storage, IOnDemandTables tables)
    {
      // Same as the connection overload, with the data source's own connection kept.
      return Create(record, storage, (ConnectionInformation)null, tables);
    }

    /// <summary>
    /// Connection override for the base data source; null leaves every source on its own
    /// connection.
    /// </summary>
    private ConnectionInformation _connection;

    /// <summary>
    /// Tables of the on-demand source documents; null when none.
    /// </summary>
    public IOnDemandTables OnDemandTables { get; private set; }

    /// <summary>
    /// The source's data source; the record's base data source comes with the connection the
    /// mapper was built for, when one was given.
    /// </summary>
    internal DataSource GetDataSource(DBMappingSourceBase source)
    {
      DataSource dataSource = source.GetDataSource();
      DataSource baseSource = _mapping.GetBaseConnection();
      // The source is returned unchanged unless an override exists, the source is the base one
      // (matched by Id), and its connection differs from the override.
      if (_connection == null || dataSource == null || baseSource == null || dataSource.Id != baseSource.Id || Equals(dataSource.Connection, _connection))
      {
        return dataSource;
      }

      // The copy keeps the original Id, so BuildTableGroups, which compares by Id, groups tables
      // just as it would with the original; only the connection changes.
      return new DataSource(dataSource.Name, _connection)
      {
        Id = dataSource.Id,
        FailureCondition = dataSource.FailureCondition,
        KeyQueryType = dataSource.KeyQueryType,
        KeyQueryReturnType = dataSource.KeyQueryReturnType,
        Tables = dataSource.Tables,
        TriesCount = dataSource.TriesCount,
        TimeBetweenTries = dataSource.TimeBetweenTries,
        TimeShift = dataSource.TimeShift,
        ConvertOnlyEventTime = dataSource.ConvertOnlyEventTime,
        UseSchema = dataSource.UseSchema,
        WSAutorization = dataSource.WSAutorization,
        AssemblyData = dataSource.AssemblyData,
        TypeName = dataSource.TypeName
      };
    }
  }
}
