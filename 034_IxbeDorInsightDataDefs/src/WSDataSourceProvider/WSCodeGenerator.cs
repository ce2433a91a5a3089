/*
 * Generates C# source text for a static method that flattens a web-service result object into rows
 * of object arrays. GenerateCode fills a template and collects the selected field keys from the
 * table group. InsertArray then walks the service method's output structure and builds a chain of
 * WSCodeElement nodes, each a foreach loop or an assignment, recording selected leaf fields in
 * _selectList. MakeCode walks that chain with an IndentedTextWriter, emitting nested blocks and
 * adding a row wherever fields are in scope. Only _variableCount is reset at the start of
 * GenerateCode; _codeElements and _selectList keep their contents for the life of the instance.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using DBMetadata = IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;


namespace IxbeDor.Insight.DataDefs.WSDataSourceProvider
{
    public class WSCodeGenerator
    {
        /// <summary>
        /// GenerateCode replaces the &lt;MethodName&gt; and &lt;Body&gt; placeholders, and the row
        /// code that MakeCode emits appends to returnGetOrders, so that identifier must stay the
        /// same in both places.
        /// </summary>
        private static string _codeTemplate = @"
namespace Ixbedor.WebServices
{
using System;
using System.Collections.Generic;

    public class GeneratedClass<MethodName>
    {
        public static List<object[]> GetReturn_<MethodName>(object obj)
        {
            List<object[]> returnGetOrders = new List<object[]>();
            <Body>
            return returnGetOrders;
        }
    }
}";

        /// <summary>
        /// Counter behind the generated names var0, var1 and so on, which makes each name unique
        /// within one GenerateCode call.
        /// </summary>
        private int _variableCount;
        /// <summary>
        /// Every element created so far, searched by GetFieldRepresentation by type name or by
        /// source expression.
        /// </summary>
        private readonly List<WSCodeElement> _codeElements = new List<WSCodeElement>();
        /// <summary>
        /// Pairs each recorded leaf field with the element whose variable it is read from; MakeCode
        /// looks up each select-list field here.
        /// </summary>
        private List<Pair<WSCodeElement, DBMetadata.IWSItem>> _selectList = new List<Pair<WSCodeElement, DBMetadata.IWSItem>>();
        /// <summary>
        /// Deepest element built so far; InsertArray hangs each new element below it and then moves
        /// it down.
        /// </summary>
        private WSCodeElement _currentLevel;



        /// <summary>
        /// Example: document name "Sales Data-v.2" with alias "Orders" gives
        /// "Sales_Data_v_2Orders". GetMethodName and GetClassName build the same names that the
        /// template produces after substitution, so callers can locate the generated method.
        /// </summary>
        private static string GetPostfixForElement(DBMappingSourceBase element, DataRowMapper dataRowMapper)
        {
            return dataRowMapper.DocumentName.Replace(" ","_").Replace("-","_").Replace(".","_") + element.AliasOrName;
        }
        public static string GetMethodName(DBMappingSourceBase element, DataRowMapper dataRowMapper)
        {
            return string.Format("GetReturn_{0}",GetPostfixForElement(element,dataRowMapper));
        }
        public static string GetClassName(DBMappingSourceBase element, DataRowMapper dataRowMapper)
        {
            return string.Format("Ixbedor.WebServices.GeneratedClass{0}", GetPostfixForElement(element, dataRowMapper));
        }
        /// <summary>
        /// element.SourceDocument.Document must be a DataSourceWSMethod; otherwise the as cast
        /// yields null and the next line throws.
        /// </summary>
        public string GenerateCode(DBMappingSourceBase element, Assembly assembly, DataBaseMappingCodeGeneration.GeneratedRowMapperDefinition mapper, TableGroup group)
        {
            _variableCount = 0;
            var ws = element.SourceDocument.Document as DataSourceWSMethod;
            // Type names are looked up first in the supplied assembly and then through
            // Type.GetType.
            ws.GetTypeById = s => assembly.GetType(s) ?? Type.GetType(s);


            StringBuilder builder = new StringBuilder(_codeTemplate);
            builder.Replace("<MethodName>",GetPostfixForElement(element,mapper.ExplicitMapper));
            var type = ws.WSType;

            // Root element at depth 0; because the counter was just reset, its variable is var0.
            var parent = new WSCodeElement(type, GenerateVariableName(), ws, 0);
            // Non-primitive types use an as cast, while primitive types need an explicit cast
            // because as works only with reference or nullable types.
            if (!DBMetadata.WSUtils.IsPrimitive(type))
            {
                parent.Builder.AppendLine(string.Format("{0} {1} = obj as {0};", type.FullName, parent.VariableName));
            }
            else
            {
                parent.Builder.AppendLine(string.Format("{0} {1} =({0}) obj ;", type.FullName, parent.VariableName));
            }
            // Keys of select-list fields that have a Field, with duplicates skipped; InsertArray
            // records a leaf field only if its key is in this set.
            HashSet<FieldKey> index = new HashSet<FieldKey>();
            foreach (var field in group.SelectListFields)
            {
                if (field.Field == null)
                    continue;
                if (index.Contains(field.Key))
                {
                    continue;
                }
                index.Add(field.Key);
            }
            _codeElements.Add(parent);
            _currentLevel = parent;
            InsertArray(ws, assembly, index, parent);

            var result = new StringBuilder();
            // Three levels of the writer's default indent place the generated lines under the
            // method body in the template.
            var wr = new IndentedTextWriter(new StringWriter(result));
            wr.Indent = 3;
            MakeCode(parent, wr,group);
            builder.Replace("<Body>",result.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Recurses down the ChildElements chain. If the child records fields, a non-primitive
        /// element emits an if block that adds a row of this level's fields when the child's source
        /// path is null (or an empty array), and an else block that descends. Otherwise the element
        /// is treated as the innermost level and always adds a row.
        /// </summary>
        private void MakeCode(WSCodeElement element, IndentedTextWriter result, TableGroup tableGroup)
        {
            if (element.ChildElements != null && element.ChildElements.FieldIndex.Count!=0)
            {
                result.WriteLine(element.Builder.ToString());

                if (element.NeedBracket)
                {
                    result.WriteLine("{");
                }
                ++result.Indent;
                if (!DBMetadata.WSUtils.IsPrimitive(element.Type))
                {
                    var cmp = "";
                    // For arrays an empty array counts like null, so a row is still produced for
                    // the outer level.
                    if (element.Type.IsArray)
                    {
                        cmp = string.Format("|| {0}.Length==0", GetFieldRepresentation(element, element.Item));
                    }
                    result.WriteLine(string.Format("if({1} {0})", cmp, GetNullCheck(element.ChildElements)));
                    result.WriteLine("{");
                    ++result.Indent;
                    result.WriteLine("List<object> objects = new List<object>();");
                    foreach (var field in tableGroup.SelectListFields)
                    {
                        if (field.Field == null)
                        {
                            result.WriteLine("objects.Add(DBNull.Value);");
                            continue;
                        }
                        // Only fields owned by this element or one of its ancestors are in scope
                        // at this point; fields of deeper levels get DBNull because their loop
                        // variables are not declared yet.
                        Pair<WSCodeElement, DBMetadata.IWSItem> pair = _selectList.Find(pair1 => ((IDBField)pair1.Second).DBName.Equals(field.Field.Id));
                        if (pair != null)
                        {
                            if (IsVariableInParentcode(pair.First, element))
                            {
                                result.WriteLine("objects.Add(" + GetFieldRepresentation(pair.First, pair.Second) + ");");
                            }
                            else
                            {
                                result.WriteLine("objects.Add(DBNull.Value);");
                            }
                        }
                        else
                        {
                            result.WriteLine("objects.Add(DBNull.Value);");
                        }
                    }
                    // Each row holds one entry per select-list field, in select-list order, which
                    // keeps the columns aligned with group.SelectListFields.
                    result.WriteLine("returnGetOrders.Add(objects.ToArray());");
                    --result.Indent;
                    result.WriteLine("}");
                    result.WriteLine("else");
                    result.WriteLine("{");
                    ++result.Indent;
                }

                var param = element.FieldAccessor;
                param.AddRange(element.FieldAccessor);
                element.FieldAccessor = param;

                MakeCode(element.ChildElements, result, tableGroup);

                // Braces opened above under NeedBracket and under the non-primitive check are
                // closed here under the same conditions, so the emitted braces balance.
                --result.Indent;
                if (element.NeedBracket)
                {
                    result.WriteLine("}");
                }
                if (!DBMetadata.WSUtils.IsPrimitive(element.Type))
                {
                    --result.Indent;
                    result.WriteLine("}");
                }

            }
            else
            {
                // Innermost level: one row for each pass through the enclosing loops, with DBNull
                // for any select-list field that no element recorded.
                result.WriteLine(element.Builder.ToString());

                if (element.NeedBracket)
                {
                    result.WriteLine("{");
                }
                ++result.Indent;
                result.WriteLine("List<object> objects = new List<object>();");
                foreach (var field in tableGroup.SelectListFields)
                {
                    if (field.Field == null)
                    {
                        result.WriteLine("objects.Add(DBNull.Value);");
                        continue;
                    }
                    Pair<WSCodeElement, DBMetadata.IWSItem> pair = _selectList.Find(pair1 => ((IDBField)pair1.Second).Id.Equals(field.Field.Id));
                    if (pair != null)
                    {
                        result.WriteLine("objects.Add(" + GetFieldRepresentation(pair.First, pair.Second) + ");");
                    }
                    else
                    {
                        result.WriteLine("objects.Add(DBNull.Value);");
                    }
                }
                result.WriteLine("returnGetOrders.Add(objects.ToArray());");
                --result.Indent;
                if (element.NeedBracket)
                {
                    result.WriteLine("}");
                }
            }
        }

        /// <summary>
        /// Follows Parent links from element upward and compares variable names, which are unique
        /// per generation run; returns true when find is element itself or one of its ancestors.
        /// </summary>
        private bool IsVariableInParentcode(WSCodeElement find, WSCodeElement element)
        {
            for (WSCodeElement current = element; current != null; current = current.Parent)
            {
                bool contains = find.VariableName.Equals(current.VariableName);

                if (contains)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Example: source "var1.Customer.Orders" gives "var1==null || var1.Customer==null ||
        /// var1.Customer.Orders==null", checking each prefix from left to right so that evaluation
        /// stops before a null dereference.
        /// </summary>
        private static string GetNullCheck(WSCodeElement body)
        {
            var source = body.SourceVariable;
            var data = source.Split(new[] { '.' });
            List<string> nullChecks = new List<string>();
            for (int i = 0; i < data.Length; ++i)
            {
                var prefix = new string[i + 1];
                Array.Copy(data, prefix, i + 1);
                nullChecks.Add(string.Join(".", prefix) + "==null");
            }
            return string.Join(" || ", nullChecks.ToArray());
        }

        private string GenerateVariableName()
        {
            return "var" + _variableCount++.ToString();
        }


        /// <summary>
        /// Creates the element for ret and links Parent to the current level and RealParent to
        /// code. It then descends and handles ret's Out fields: nested field lists recurse, and
        /// leaf fields are kept only if their key was selected. ChildElements holds one element, so
        /// the result is a chain, and because _currentLevel is not restored after recursion, a
        /// later sibling list nests under the deepest element built before it.
        /// </summary>
        private void InsertArray(DBMetadata.IWSItem ret, Assembly assembly, HashSet<FieldKey> index, WSCodeElement code)
        {
            string name = GenerateVariableName();
            var originalType = ret.Type;
            Type type = DBMetadata.WSUtils.GetListType(originalType, assembly);
            var newWSCodeELement = new WSCodeElement(type, name, ret, _currentLevel.Depth + 1);
            bool isRootType = ret is DataSourceWSMethod;
            string source = GetFieldRepresentation(_currentLevel, ret);
            newWSCodeELement.SourceVariable = source;
            // A nested item, or a root method that returns an array, becomes a loop, for example
            // "foreach (Order var1 in var0)". A root that returns a single object becomes an
            // assignment such as "Order var1 =var0;".
            if ((isRootType && ret.Type.IsArray) || !isRootType)
            {
                newWSCodeELement.Builder.Append(string.Format("foreach ({2} {1} in {0})", source, name, type.FullName));
                newWSCodeELement.NeedBracket = true;
            }
            else
            {
                newWSCodeELement.Builder.Append(string.Format("{2} {1} ={0};", source, name, originalType.FullName));
            }
            _codeElements.Add(newWSCodeELement);
            newWSCodeELement.Parent = _currentLevel;
            newWSCodeELement.RealParent = code;
            _currentLevel.ChildElements = newWSCodeELement;

            _currentLevel = newWSCodeELement;
            // ret must implement IFieldList; the cast throws otherwise.
            foreach (DBMetadata.IWSItem field in ((IFieldList)ret).Fields)
            {
                if (field.ParameterType == DBMetadata.EWSParameterType.Out)
                {
                    if (field is IFieldList)
                    {
                        InsertArray(field, assembly,index, newWSCodeELement);
                    }
                    else
                    {
                        // Key is the parent item's name plus the field's database name, which
                        // matches how the select-list keys are stored in index.
                        if (!index.Contains(new FieldKey(ret.Name,((IDBField)field).DBName)))
                            continue;
                        _currentLevel.FieldIndex.Add(field);
                        _selectList.Add(new Pair<WSCodeElement, DBMetadata.IWSItem>(newWSCodeELement, field));
                    }
                }
            }
        }

        /// <summary>
        /// Starts from body's variable and appends member names along wsItem's TypePath. A Method
        /// or Class step restarts from an in-scope element whose type full name matches that step,
        /// or keeps the current text if none matches. When both the element type and the item type
        /// are primitive, the loop variable itself is the value.
        /// </summary>
        private string GetFieldRepresentation(WSCodeElement body, DBMetadata.IWSItem wsItem)
        {
            StringBuilder builder = new StringBuilder(body.VariableName);
            var current = body;
            foreach (var pair in wsItem.TypePath)
            {
                if (pair.Type != DBMetadata.EStructureType.Method && pair.Type != DBMetadata.EStructureType.Class)
                {
                    builder.Append("." + pair.Name);
                }
                else
                {
                    current = _codeElements.Find(element => element.Type.FullName.Equals(pair.Name) &&IsVariableInParentcode(element, body));
                    if (current != null)
                    {
                        builder = new StringBuilder(current.VariableName);
                    }
                    else
                    {
                        current = body;
                    }
                }
                if (DBMetadata.WSUtils.IsPrimitive(current.Type) && DBMetadata.WSUtils.IsPrimitive(wsItem.Type))
                {
                    return current.VariableName;
                }
            }
            // If the built path equals the source of an in-scope loop, the loop variable is
            // returned instead. For example, "var0.Items" becomes var1 when var1 iterates
            // var0.Items.
            var code = _codeElements.Find(codeElement => builder.ToString().Equals(codeElement.SourceVariable) &&IsVariableInParentcode(codeElement, body));
            if (code!=null)
            {
                return code.VariableName;
            }

            return builder.ToString();
        }
    }
}
