/*
 * Generates C# source text that copies one event row into a result array. Init gathers the derived
 * fields of every source reachable from the mapping's root sources through their joined sources.
 * AddDirectMappers then registers a transformation delegate for each dimension item that has an
 * element mapper and is not one of those derived fields. MappingCode emits one assignment per
 * item, calling that delegate when one exists and otherwise reading the query column, and then
 * appends the key fields. MappingFunctions emits the bodies of the helper functions those
 * assignments call. Init must run before both, since they read the dictionaries it fills.
 */
#region Ô»ÏÎ¥Ã­Û
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using log4net;
#endregion

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
  public class BaseFieldsMappingDelegatesGenerator
  {
    #region Constructors and Destructors

    public BaseFieldsMappingDelegatesGenerator(
      GeneratedRowMapperDefinition mapperDefinition,
      DBMapping mapping)
    {
      _mapperDefinition = mapperDefinition;
      _mapper = mapperDefinition.ExplicitMapper;
      _mapping = mapping;
      _items = mapperDefinition.Items;
    }

    #endregion

    #region Fields
    /// <summary>
    /// Field-value functions already generated, keyed by field index, so AddFieldValueFunction can
    /// hand back an existing one. MappingFunctions writes out every entry.
    /// </summary>
    public readonly Dictionary<int, CodeElementDefinition> RealFieldValuesFuntctionDefinitions
      = new Dictionary<int, CodeElementDefinition>();

    /// <summary>
    /// Transformation delegates keyed by the item's IndexInRecord. ItemDataCode calls the delegate
    /// for an index when one is present instead of copying a query column.
    /// </summary>
    private readonly Dictionary<int, CodeElementDefinition> _idealFieldsConverters
      = new Dictionary<int, CodeElementDefinition>();
    private readonly DataRowMapper _mapper;

    private readonly DBMapping _mapping;
    private readonly DimensionItemCollection _items;

    /// <summary>
    /// Definition of derived elements mapped on thread of sorces
    /// </summary>
    public IEnumerable<DerivedField> TransformationMappers;
    private readonly GeneratedRowMapperDefinition _mapperDefinition;
    #endregion

    #region Public methods

    public virtual void Init()
    {
      List<DerivedField> derivedFields = new List<DerivedField>();
      // TreeAsEnumerable walks every source reachable from the roots through JoinedSources, and
      // each source's derived fields are appended to one list.
      _mapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources)
        .Select(sourceBase => sourceBase.DerivedFields)
        .ForEach(fieldCollection => derivedFields.AddRange(fieldCollection));
      TransformationMappers = derivedFields;
      // Derived fields are collected first so that AddDirectMappers can skip items whose database
      // name belongs to one of them.
      AddDirectMappers(derivedFields);
    }

    public int ResultDataSize
    {
      get
      {
        return _mapperDefinition.ExplicitMapper.IdealFieldsCount;
      }
    }

    #endregion

    #region Methods

    public CodeElementDefinition AddFieldValueFunction(
      [NotNull] ElementMapper mapper)
    {
      if (mapper == null)
      {
        throw new ArgumentNullException("mapper");
      }

      Dictionary<int, CodeElementDefinition> currentDictionary
        = RealFieldValuesFuntctionDefinitions;

      CodeElementDefinition idealFieldFunction;

      int realIdx = _mapper.GetRealFieldIdx(mapper);
      // Returns the cached function if one exists. Otherwise the template is filled for the field
      // index and the function name replaces the <FunctionName> placeholder.
      if (currentDictionary.TryGetValue(realIdx, out idealFieldFunction))
      {
        return idealFieldFunction;
      }

      string funcName = CodeTemplate.GetFieldValueFunctionName(mapper);
      
      int idealFieldIndex = _mapperDefinition.GetRealFieldIdx(mapper);

      string funcText =
        CodeTemplate.GetFieldValueWithOffsetFunctionTemplate(idealFieldIndex);

      funcText = funcText.Replace("<FunctionName>", funcName);

      idealFieldFunction = new CodeElementDefinition(funcName, funcText);
      currentDictionary.Add(idealFieldIndex, idealFieldFunction);
      return idealFieldFunction;
    }

    public StringBuilder MappingCode
    {
      get
      {
        StringBuilder stringBuilder
          = new StringBuilder();
        // Counts the items emitted, so after the loop it equals the number of items and the key
        // fields land at the next positions. For example, 3 items and key fields 7 and 9 give
        // data[3] = realEventData[7] and data[4] = realEventData[9].
        int parentVariableIdx = 0;

        // sequence is not important
        foreach (DimensionItem item in _items)
        {
          // Each item's code writes to data at the item's own IndexInRecord, not at the loop
          // counter.
          int vi = _mapper.FindElementMapper(item).IndexInRecord;
          stringBuilder.AppendFormat(ItemDataCode(item, "data", ref vi));
          parentVariableIdx++;
        }

        foreach (int keyFieldIdx in _mapperDefinition.GetKeyFields())
        {
          var realFieldAccessCode = string.Format("realEventData[{0}]", keyFieldIdx);
          string code = ResultDataSetter("data", parentVariableIdx, realFieldAccessCode);
          stringBuilder.Append(code);
          parentVariableIdx++;
        }

        return stringBuilder;
      }
    }

    #endregion

    protected void AddDirectMappers(List<DerivedField> derivedFields)
    {
      foreach (DimensionItem item in _items)
      {
        ElementMapper find = null;

        // Searches the containers in dictionary order and stops at the first one holding a mapper
        // whose element Id equals the item's Id. Mappers with no Element are ignored.
        foreach (DataRowMapper.IdealIndexDataContainer indexDataContainer in _mapper.TemporaryIdealEventIndex.Values)
        {
          find = indexDataContainer.EventIndex
            .Where(elementMapper => elementMapper.Element != null)
            .ToList()
            .Find((mapper) => mapper.Element.Id.Equals(item.Id));
          if (find != null)
          {
            break;
          }
        }

        // Items with no matching element mapper get no delegate here.
        if (find == null)
        {
          continue;
        }

        // Items whose real element's DBName matches a derived field's Name are also skipped
        // without a delegate.
        if (find != null && find.RealElement != null
          && derivedFields.Find(field => field.Name.Equals(find.RealElement.DBName)) != null)
        {
          continue;
        }

        // An InvalidOperationException while building the operand is logged, and the item is left
        // without a delegate; the loop goes on to the next item.
        try
        {
          string getFieldString = GetGetEventFieldOperand(find);

          AddDelegateFunction(find, getFieldString);
        }
        catch (InvalidOperationException e)
        {
          var logger = LogManager.GetLogger(typeof (BaseFieldsMappingDelegatesGenerator));

          logger.Error("Can not generate function for field", e);
        }
      }
    }

    /// <summary>
    /// Fills the transformation template's &lt;FunctionName&gt; and &lt;Expressions&gt;
    /// placeholders and stores the result under path.IndexInRecord. A later call for the same index
    /// replaces the earlier delegate.
    /// </summary>
    public CodeElementDefinition AddDelegateFunction(ElementMapper path, string expression)
    {
      int idealFieldIdx = path.IndexInRecord;

      string funcName = CodeTemplate.TranfromationDelegateFunctionName(path);
      string funcDef = CodeTemplate.TransformationDelegateFunctionTemplate;

      // Set name of Field Generator Function
      funcDef = funcDef.Replace("<FunctionName>", funcName);
      //add expression
      funcDef = funcDef.Replace("<Expressions>", expression);

      CodeElementDefinition newDelegate = new CodeElementDefinition(funcName, funcDef);

      _idealFieldsConverters[idealFieldIdx] = newDelegate;

      return newDelegate;
    }

    internal string GetGetEventFieldOperand(ElementMapper path)
    {
      // Registers or reuses the field-value function for path as a side effect, and returns the
      // text of a call to it with the data argument.
      string funcName = AddFieldValueFunction(path).ElementName;
      return String.Format("{0}(data)", funcName);
    }

    protected string ItemDataCode(DimensionItem item, string parentVariable, ref int parentVariableIdx)
    {
      ElementMapper pathMapper = _mapper.FindElementMapper(item);

      StringBuilder stb = new StringBuilder();

      CodeElementDefinition elementDefenition;

      // A registered delegate takes precedence over reading the query column.
      bool mappedDerivedField
        = _idealFieldsConverters.TryGetValue(pathMapper.IndexInRecord, out elementDefenition);

      if (mappedDerivedField)
      {
        var expr = String.Format("{0}(realEventData)", elementDefenition.ElementName);

        string opCode = ResultDataSetter(parentVariable, parentVariableIdx, expr);
        stb.Append(opCode);

        parentVariableIdx++;
        return stb.ToString();
      }
      else
      {
        int idx = pathMapper.IndexInQuery;

        // A negative IndexInQuery means the item has no query column, so the generated code stores
        // Type.Missing instead of a value.
        if (idx < 0)
        {
          // ReSharper disable once LocalizableElement
          stb.AppendFormat("       {0}[{1}] = Type.Missing;{2}", parentVariable, parentVariableIdx, Environment.NewLine);
        }
        else
        {
          string expr = String.Format("realEventData[{0}]", idx);
          string opCode = ResultDataSetter("data", parentVariableIdx, expr);
          stb.Append(opCode);
        }

        // Every branch advances the caller's index by exactly one.
        parentVariableIdx++;
      }

      return stb.ToString();
    }

    #region Properties

    public string MappingFunctions
    {
      get
      {
        StringBuilder stringBuilder = new StringBuilder();

        // Field-value functions are emitted first, then the transformation delegates that call
        // them.
        foreach (CodeElementDefinition function in RealFieldValuesFuntctionDefinitions.Values)
        {
          stringBuilder.Append(function.Defenition);
        }

        foreach (
          CodeElementDefinition function in
            _idealFieldsConverters.Values
          )
        {
          var element = function.Defenition;
          var expr = function.AdditionalExpression;
          // A non-empty AdditionalExpression gets a trailing semicolon, e.g. "x = 1" becomes "x =
          // 1;", before it replaces the <AddExpressions> placeholder. An empty one simply removes
          // the placeholder.
          if (!string.IsNullOrEmpty(expr))
          {
            expr = expr + ";";
          }
          element = element.Replace("<AddExpressions>", expr);
          stringBuilder.Append(element);
        }

        return stringBuilder.ToString();
      }
    }

    #endregion

    /// <summary>
    /// Returns two indented lines of generated code, each ending with Environment.NewLine: the
    /// assignment, and a check that replaces the literal string "&lt;NULL&gt;" with DBNull.Value.
    /// For example, ("data", 3, "realEventData[5]") yields data[3] = realEventData[5]; followed by
    /// if( "&lt;NULL&gt;".Equals(data[3]) ) data[3] = DBNull.Value;
    /// </summary>
    internal static string ResultDataSetter(string parentVariable, int parentVariableIdx, string valueExpr)
    {
      var stb = new StringBuilder();

      stb.AppendFormat("       {0}[{1}] = {2};{3}", parentVariable, parentVariableIdx, valueExpr, Environment.NewLine);
      stb.AppendFormat("       if( \"<NULL>\".Equals({0}[{1}]) ) {0}[{1}] = DBNull.Value;{2}", 
        parentVariable, parentVariableIdx, Environment.NewLine);

      return stb.ToString();
    }
  }
}
