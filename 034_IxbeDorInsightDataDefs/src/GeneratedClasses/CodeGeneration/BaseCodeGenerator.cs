/*
 * Produces the C# source text of a data-row mapper class from a database mapping and saves it as a
 * .cs file. GenerateDataRowMapperClass creates a fresh BaseFieldsMappingDelegatesGenerator and
 * clears the per-class variable state. It then walks every source in the mapping tree, and for
 * each internally calculated derived field that the row mapper resolves, turns the field's
 * transformation expression into a C# expression string and registers it as a delegate body.
 * GetExpression and GetOperand recurse through statements and operands, each operand kind emitting
 * its own code fragment; some fragments also record helper fields in _fields, which later fill the
 * template's field and constructor placeholders. GenDataRowMapperClassesToPath runs the generator
 * and writes the result to disk.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;

using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using log4net;
#endregion

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
    public class BaseCodeGenerator
    {

        #region Properties
        /// <summary>
        /// Shared by all instances; error paths log here before throwing or rethrowing.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(BaseCodeGenerator));
      
        /// <summary>
        /// Resolves field operands and derived fields to element mappers, both while building
        /// expressions and while walking the mapping sources.
        /// </summary>
        private readonly DataRowMapper _mapper;
        /// <summary>
        /// Passed to each new delegates generator, and its source tree is walked to find derived
        /// fields.
        /// </summary>
        private readonly DBMapping _mapping;

        /// <summary>
        /// Keyed by constant document Id and filled once in the constructor; GetStoredConstant
        /// reads it, and an Id absent from it yields an empty string.
        /// </summary>
        private Dictionary<Guid, ConstantDocument> ConstantDefinitions;

        private BaseFieldsMappingDelegatesGenerator _delegatesGenerator;

        /// <summary>
        /// Replaced on every GenerateDataRowMapperClass call; GetEventOperand reads it, so it must
        /// be set before any expression containing event fields is generated.
        /// </summary>
        protected BaseFieldsMappingDelegatesGenerator DelegatesGenerator
        {
            get { return _delegatesGenerator; }
            set { _delegatesGenerator = value; }
        }

        /// <summary>
        /// Resets only the variable bookkeeping; _fields is not cleared here, so helper fields
        /// added while generating one class stay registered for later classes generated by the same
        /// instance.
        /// </summary>
        protected void Initialize()
        {
            Variables.Clear();
            VariablesExpressions.Clear();
        }

        /// <summary>
        /// Key is the declaration text such as "object a0", value the expression generated for it;
        /// its Count also picks the next variable name.
        /// </summary>
        private Dictionary<string, string> Variables = new Dictionary<string, string>();
        /// <summary>
        /// Holds the same declaration keys in the order they were created.
        /// </summary>
        private List<string> VariablesExpressions = new List<string>();
        /// <summary>
        /// Helper fields of the generated class, keyed by a logical name so each is added at most
        /// once; every entry becomes a private field and a constructor assignment.
        /// </summary>
        private Dictionary<string, FieldCodeElement> _fields = new Dictionary<string, FieldCodeElement>();
        /// <summary>
        /// _fields key under which the calendar calculator helper is registered.
        /// </summary>
        private const string CalendarCalculator = "CalendarCalculator";

        #endregion


        /// <summary>
        /// ToDictionary throws if two ConstantDocuments share an Id, so constants must have unique
        /// Ids for construction to succeed.
        /// </summary>
        public BaseCodeGenerator(DataRowMapper mapper, IDocumentStorage repository, DBMapping mapping)
        {
            _mapper = mapper;
            _mapping = mapping;
            ConstantDefinitions =repository.GetAllDocuments<ConstantDocument>().ToDictionary(definition => definition.Id);
        }

        public DataRowMapper Mapper { get { return _mapper; } }
           


        #region Context Construction

        #region Other
        /// <summary>
        /// Init is called before returning, so callers receive a generator ready for
        /// AddDelegateFunction and the accessor lookups.
        /// </summary>
        private static BaseFieldsMappingDelegatesGenerator GetDataRowMappingGenerator(GeneratedRowMapperDefinition dataRowMapper, DBMapping mapping)
        {
            BaseFieldsMappingDelegatesGenerator contextFieldsMappingInfo = new BaseFieldsMappingDelegatesGenerator(dataRowMapper,mapping);
            contextFieldsMappingInfo.Init();
            return contextFieldsMappingInfo;
        }
         
        /// <summary>
        /// A math expression is rendered by concatenating its elements in order: operands through
        /// GetOperand, operators as their code text padded with spaces, and nested math expressions
        /// recursively. For example, operand A, an operator whose code is "+", and operand B give
        /// "A + B". An empty statement yields an empty string; Formula and any other kind are
        /// logged and throw ApplicationException.
        /// </summary>
        protected string GetExpression(Parameters parameters, ETypeKind valueType)
        {
            switch (parameters.Statement.StatementType)
            {
                case EStatementType.MathExpression:
                    {
                        StringBuilder result = new StringBuilder();
                        MathExpression mathExpression = (MathExpression)parameters.Statement;
                        foreach (var element in mathExpression.ExpressionElements)
                        {
                            // Elements matching none of the three branches add nothing. A nested
                            // MathExpression gets Parameters built only from itself, so the outer
                            // flags are not passed down.
                            if (element is BaseOperand)
                                result.Append(GetOperand(new Parameters(parameters,(BaseOperand)element,parameters.UseOperand), valueType));
                            else
                                if (element is Operator)
                                {
                                    result.Append(string.Format(" {0} ", ((Operator)element).CodeRepresentation));
                                }
                            else
                                if (element is MathExpression)
                                {
                                    result.Append(GetExpression(new Parameters((MathExpression)element), valueType));
                                }
                        }
                        return result.ToString();
                    }
                case EStatementType.EmptyStatement:
                    return String.Empty;
                case EStatementType.Formula:
                default:

                    Logger.Error("Unknown Statement");
                    throw new ApplicationException("Unknown Statement");
            }
        }

        /// <summary>
        /// Builds a chained C# conditional, one "when ? then : " segment per case followed by the
        /// final fallback. Two cases with a default give "w1 ? t1 : w2 ? t2 : d". When statements
        /// are built with true as the third Parameters argument, unlike then statements.
        /// </summary>
        protected virtual  string GetConditionExpression(Parameters parameters, ETypeKind resultType)
        {
            ConditionalOperand conditions = (ConditionalOperand)parameters.Operand;

            StringBuilder expression = new StringBuilder();

             foreach (ConditionalCase conditonCase in conditions.Cases)
             {
                 expression.Append(string.Format("{0} ? {1} : ", GetExpression(new Parameters(parameters,conditonCase.WhenStatement,true), resultType),
                                                                  GetExpression(new Parameters(parameters, conditonCase.ThenStatement), resultType)));
             }

             // Without a default, the fallback is the type's default value emitted as a cast
             // constant, so the conditional always ends in a value.
             if (conditions.UseDefault)
             {
                 expression.AppendFormat("{0}", GetExpression(new Parameters(parameters, conditions.DefaultStatement), resultType));
             }
             else
             {
                 expression.AppendFormat("{0}", GetConstant(new Constant(Common.TypeUtils.TypeConversion.GetDefaultValue(resultType).ToString(),resultType, false), false));
             }
            return expression.ToString();
        }


        /// <summary>
        /// Dispatches on the operand kind; convert reaches only the constant branches, and unknown
        /// kinds are logged and throw ApplicationException.
        /// </summary>
        protected string GetOperand(Parameters parameters, ETypeKind resultType, bool convert = false)
        {
            switch (parameters.Operand.OperandType)
            {
                case EOperandType.EventField:
                    return GetEventOperand(parameters, resultType);
                case EOperandType.NewVariable:
                    var variableOperand = (NewVariableOperand)parameters.Operand;
                    // Parentheses keep the variable's expression as one unit inside surrounding
                    // operators.
                    return "(" + GetVariableOperand(new Parameters(parameters, variableOperand.DeterminantStatement), resultType) + ")";
                case EOperandType.Constant:
                    return GetConstant(parameters.Operand, convert);
                case EOperandType.StoredConstant:
                    return GetStoredConstant(parameters.Operand, convert);
                case EOperandType.ExpressionFunction:
                    return GetExpressionFunction(parameters, resultType);
                case EOperandType.Conditional:
                    return GetConditionExpression(parameters, resultType);
                case EOperandType.DateDiffBusinessFunction:
                    return GetDateDiffBusiness(parameters);
                case EOperandType.Calendar:
                    return GetCalendar(parameters);
                case EOperandType.SQLFunction:
                    return GetConditionForSQlFunc(parameters, resultType);
                default:
                    Logger.Error("Unknown operand type");
                    throw new ApplicationException("Unknown operand type");
            }
        }

        private string GetConditionForSQlFunc(Parameters parameters, ETypeKind resultType)
        {
            var function = (SQLFunctionOperand)parameters.Operand;
            if (PredefinedFunctionManager.GetMethods().Contains(function.Name))
            {
                StringBuilder argsList = new StringBuilder("PredefinedFunctions." + function.Name + "(");
                foreach (var parameter in function.Arguments)
                {
                    var param = function[parameter];
                    argsList.Append(GetExpression(new Parameters(param), resultType));
                    argsList.Append(", ");
                }
                // Drops the trailing ", " after the last argument; with no arguments nothing was
                // appended, so "F()" results.
                if (function.Arguments.Count > 0)
                    argsList.Remove(argsList.Length - 2, 2);
                argsList.Append(")");
                var inFunctionResultType = PredefinedFunctionManager.Instance.GetFunctionTypeKind(function.Name);
                var convertFunctionName = ConvertFunction(inFunctionResultType);
                if (!string.IsNullOrEmpty(convertFunctionName))
                {
                    return string.Format("{0}({1})", convertFunctionName, argsList);
                }
                else return argsList.ToString();
            }
            else
                throw new ServerException("Predifined function " + function.Name + " not found");

        }

      
        /// <summary>
        /// Emits an indexer lookup of the calendar by name in DocumentProviderForCode.Calendars; an
        /// operand that is not a CalendarOperand yields an empty string.
        /// </summary>
        private string GetCalendar(Parameters parameters)
        {
            var calendar = parameters.Operand as CalendarOperand;
            if (calendar != null)
            {
                return string.Format("DocumentProviderForCode.Calendars[\"{0}\"]", calendar.Name);
            }
            return "";
        }


        /// <summary>
        /// Makes sure the generated class has a CustomCalendarCalculation field named _ccc, then
        /// builds a null-guarded call to it. Each argument is rendered twice: once as a value and
        /// once with the false Parameters flag for the null test. With three arguments the result
        /// is "c1!=null &amp;&amp; c2!=null &amp;&amp; c3!=null ? (object)_ccc.Calculate(v1, v2,
        /// Frequency.T, v3): null".
        /// </summary>
        private string GetDateDiffBusiness(Parameters parameters)
        {
            var function = parameters.Operand as DateDiffBusinessFunctionOperand;
            if (!_fields.ContainsKey(CalendarCalculator))
            {
                _fields.Add(CalendarCalculator, new FieldCodeElement()
                {
                    _constructorInitialize = "new CustomCalendarCalculation()",
                    _name = "_ccc",
                    _type = "CustomCalendarCalculation"
                });
            }
            List<string> values = new List<string>();
            List<string> nullChecker = new List<string>();
            for (int i = 0; i < function.Arguments.Count; i++)
            {
                var parameter = function.Arguments[i];
                // The frequency member is inserted just before the third argument's value, so with
                // fewer than three arguments it is never added.
                if (i == 2)
                {
                    values.Add("Frequency." + function.Type);
                }
                var param = function[parameter];
                var check = new Parameters(param);
                // Overwrites the value type of this date-diff operand itself, not of the argument,
                // and repeats on every iteration.
                parameters.Operand.ValueType = ETypeKind.DateTime;
                values.Add(GetExpression(check, ETypeKind.DateTime));
                var paramNotUse = new Parameters(param, false);
                nullChecker.Add(GetExpression(paramNotUse, ETypeKind.DateTime));
            }
            return string.Format("{0} ? (object)_ccc.Calculate({1}): null", string.Join("!=null && ", nullChecker) + "!=null", string.Join(", ", values));
        }

        /// <summary>
        /// Same call shape and result conversion as the SQL function branch, but the name is not
        /// checked against PredefinedFunctionManager's method list.
        /// </summary>
        private string GetExpressionFunction(Parameters parameters, ETypeKind resultType)
        {
            var function = (ExpressionFunctionOperand)parameters.Operand;
            StringBuilder argsList = new StringBuilder("PredefinedFunctions." + function.Name + "(");
            foreach (var parameter in function.Arguments)
            {
                var param = function[parameter];
                argsList.Append(GetExpression(new Parameters(param), resultType));
                argsList.Append(", ");
            }
            if (function.Arguments.Count > 0)
                argsList.Remove(argsList.Length - 2, 2);
            argsList.Append(")");
            var inFunctionResultType = PredefinedFunctionManager.Instance.GetFunctionTypeKind(function.Name);
            var convertFunctionName = ConvertFunction(inFunctionResultType);
            if (!string.IsNullOrEmpty(convertFunctionName))
            {
                return string.Format("{0}({1})", convertFunctionName, argsList);
            }
            else return argsList.ToString();

        }


        /// <summary>
        /// A Directly constant is emitted as its raw value text; otherwise its representation is
        /// prefixed with a cast to its C# type, so an Int constant becomes "(long)" followed by
        /// that representation.
        /// </summary>
        private string GetConstant(BaseOperand operand, bool convert)
        {
            var op = (Constant)operand;
            if (op.Directly)
                return string.Format("{0}", op.Value);
            else
                return string.Format("({0}){1}", GetCSharpTypeName(op.ValueType), op.GetValueRepresentation(convert));

        }

        /// <summary>
        /// The representation is built from the stored document's own type, while the cast uses the
        /// operand's ValueType. A Directly document emits its raw stored value, and an unknown
        /// ConstantId yields an empty string.
        /// </summary>
        private string GetStoredConstant(BaseOperand operand, bool convert)
        {
            var op = (StoredConstant)operand;
            if(ConstantDefinitions.ContainsKey(op.ConstantId))
            {
           
            ConstantDocument constantDocument = ConstantDefinitions[op.ConstantId];

            string value = Constant.GetValueRepresentation(constantDocument.Value, constantDocument.Type, convert);


            if (constantDocument.Directly)
                return string.Format("{0}", constantDocument.Value);
            else
                return string.Format("({0}){1}", GetCSharpTypeName(op.ValueType), value);
            }
            return "";
        }

        /// <summary>
        /// Int maps to long and Float to double; kinds without a case map to object, and
        /// useMetricDateTime switches DateTime to KPIDateTime.
        /// </summary>
        public string GetCSharpTypeName(ETypeKind dataType, bool useMetricDateTime)
        {
            switch (dataType)
            {
                case ETypeKind.Bool:
                    return "bool";
                case ETypeKind.DateTime:
                    if (useMetricDateTime)
                    {
                        return "KPIDateTime";
                    }
                    else
                    {
                        return "DateTime";
                    }
                case ETypeKind.Float:
                    return "double";
                case ETypeKind.Guid:
                    return "Guid";
                case ETypeKind.Int:
                    return "long";
                case ETypeKind.String:
                    return "string";
                default:
                    return "object";
            }
        }

        #endregion

        #region MappingCode Generation
        /// <summary>
        /// Names variables "a" plus the current count, so the first is a0 and the next a1. The key
        /// is registered before its expression is generated, so a variable nested inside it is
        /// numbered after it. The expression is stored under the key and also returned, so callers
        /// inline the expression, not the name.
        /// </summary>
        protected string GetVariableOperand(Parameters parameters, ETypeKind resultType)
        {
            string varName = "a" + Variables.Count;
            string varKey = string.Format("object {0}", varName);
            VariablesExpressions.Add(varKey);
            Variables.Add(varKey, "");
            var result = GetExpression(parameters, resultType);
            Variables[varKey] = result;
            return result;
        }

        /// <summary>
        /// A field matching an internally calculated derived field is replaced by that field's
        /// transformation expression, rendered recursively with the derived field's value type. An
        /// event-time field becomes "moment". Any other field uses the delegates generator's
        /// accessor code: wrapped in new Operand when UseOperand is set, converted or cast when
        /// IsExpression is set, and returned as is otherwise.
        /// </summary>
        protected string GetEventOperand(Parameters parameters,ETypeKind resultType)
        {
            var field = parameters.Operand as FieldOperand;
            if (field != null)
            {
                var df =DelegatesGenerator.TransformationMappers.Where(derived => derived.InternalCalculation && derived.Name == field.FieldId).FirstOrDefault();
                if (df != null)
                {
                    return GetExpression(new Parameters(df.TransformationExpression), df.ValueType);
                }
            }

            // Unlike the as cast above, this direct cast throws InvalidCastException when the
            // operand is not a FieldOperand.
            var eventField = (FieldOperand)parameters.Operand;

            if (eventField.IsEventTime)
            {
                return "moment";
            }

            var fieldMapper = _mapper.FindElementMapper(eventField);

            var getValueString = _delegatesGenerator.GetGetEventFieldOperand(fieldMapper);

            if (parameters.IsExpression)
            {
                if (parameters.UseOperand)
                {
                    return string.Format("new Operand({0})", getValueString);
                }
                else
                {
                    // An empty name means no Convert method fits this type, so a C# cast is
                    // emitted instead, e.g. "(string)(accessor)".
                    var convertFunction = this.ConvertFunction(parameters.Operand.ValueType);
                    if (convertFunction != string.Empty)
                    {
                        return string.Format("{0}({1})", convertFunction,getValueString); 
                    }
                    else
                        return string.Format("({0})({1})", GetCSharpTypeName(parameters.Operand.ValueType), getValueString);    
                }

            }
            return getValueString;
        }

        /// <summary>
        /// Only Bool, Float, DateTime and Int have Convert methods here; String, Guid and other
        /// kinds return an empty string, which callers read as "no conversion".
        /// </summary>
        public string ConvertFunction(ETypeKind dataType)
        {
            switch (dataType)
            {
                case ETypeKind.Bool:
                    return "Convert.ToBoolean";
                case ETypeKind.Float:
                    return "Convert.ToDouble";
                case ETypeKind.DateTime:
                    return "Convert.ToDateTime";
               
                case ETypeKind.Int:
                    return "Convert.ToInt64";
                default:
                    return string.Empty;
            }

        }

        public string GetCSharpTypeName(ETypeKind dataType)
        {
            return GetCSharpTypeName(dataType, false);
        }

        /// <summary>
        /// The order matters: the delegates generator must exist and the variables be reset before
        /// any expression is built, and the field and constructor placeholders are filled only
        /// after the walk, so helper fields registered while generating are included.
        /// </summary>
        public string GenerateDataRowMapperClass(GeneratedRowMapperDefinition dataRowMapper)
        {

            DelegatesGenerator = GetDataRowMappingGenerator(dataRowMapper, _mapping);
            Initialize();

            StringBuilder classCode = new StringBuilder(CodeTemplate.DataRowMapperClassCodeTemplate());
            string className = MappingGenerationNamesProvider.GetMapperGeneratedClassName(dataRowMapper.ExplicitMapper.DocumentName, typeof(BaseEventMapperGeneratedClass));
            var eventTypeId = dataRowMapper.ExplicitMapper.DocumentId;
            StringBuilder usings = new StringBuilder();

            foreach (string property in CodeTemplate.RecordMapperClassUsings)
            {
                usings.Append(string.Format("using {0};{1}", property, Environment.NewLine));
            }
            // TreeAsEnumerable follows JoinedSources, so joined sources are visited as well as
            // root sources.
            foreach (DBMappingSourceBase source in _mapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources))
            {
                foreach (DerivedField addedProperty in source.DerivedFields)
                {
                    var mapper = _mapper.FindElementMapper(new FieldKey(source.AliasOrName, addedProperty.Name));
                    // Derived fields that the row mapper does not resolve, or that are not
                    // internally calculated, get no delegate.
                    if (mapper != null && addedProperty.InternalCalculation)
                    {
                        try
                        {
                            var param = new Parameters(addedProperty.TransformationExpression);
                            var expression = GetExpression(param, addedProperty.ValueType);
                            DelegatesGenerator.AddDelegateFunction(mapper, expression);

                        }
                        catch (Exception ex)
                        {
                            Logger.ErrorFormat("Can't generate transformation for field {0}. Error : {1}",addedProperty.Name, ex.Message);
                            // A failing field still receives a delegate, with Type.Missing as its
                            // body, so one bad expression does not stop the class from being
                            // generated.
                            _delegatesGenerator.AddDelegateFunction(mapper, "Type.Missing");
                        }
                    }
                }
            }



            classCode.Replace("<Field>", ConstructFieldsCode());
            classCode.Replace("<Init>", ConstructConstructorCode());
            // The event type id is embedded as a Guid constructor call in the generated code.
            classCode.Replace("<RealEventTypeId>", string.Format("new Guid(\"{0}\")", eventTypeId));
            classCode.Replace("<Using>", usings.ToString());
            classCode.Replace("<Namespace>", "IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation");
            classCode.Replace("<ClassName>", className);
            classCode.Replace("<EventMappingFunctions>", _delegatesGenerator.MappingFunctions);
            classCode.Replace("<DataDefenitionCode>", _delegatesGenerator.MappingCode.ToString());
            // Invariant culture keeps the emitted number independent of the machine's locale.
            classCode.Replace("<DataSize>", _delegatesGenerator.ResultDataSize.ToString(CultureInfo.InvariantCulture));
            return classCode.ToString();
        }

        /// <summary>
        /// Emits one "name = initializer ;" per helper field, e.g. "_ccc = new
        /// CustomCalendarCalculation() ;".
        /// </summary>
        private string ConstructConstructorCode()
        {
            StringBuilder constructorCode = new StringBuilder();
            foreach (FieldCodeElement fieldCodeElement in _fields.Values)
            {
                constructorCode.Append(string.Format("{0} = {1} ;", fieldCodeElement._name, fieldCodeElement._constructorInitialize));
            }
            return constructorCode.ToString();
        }

        /// <summary>
        /// Emits one "private type name ;" per helper field, e.g. "private
        /// CustomCalendarCalculation _ccc ;", matching the assignments built for the constructor.
        /// </summary>
        private string ConstructFieldsCode()
        {
            StringBuilder fieldDeclarationCode = new StringBuilder();
            foreach (FieldCodeElement fieldCodeElement in _fields.Values)
            {

                fieldDeclarationCode.Append(string.Format("private {0} {1} ;", fieldCodeElement._type, fieldCodeElement._name));
            }
            return fieldDeclarationCode.ToString();
        }

        /// <summary>
        /// Describes one helper field: its C# type, its name, and the expression assigned to it in
        /// the generated constructor.
        /// </summary>
        private class FieldCodeElement
        {
            public string _type;
            public string _name;
            public string _constructorInitialize;
        }
        #endregion

        #region ClassGeneration

         /// <summary>
         /// Generation errors are logged and rethrown; empty generated code writes nothing. The
         /// folder name is appended to path with no separator, so path must end in one: "C:\out\"
         /// gives "C:\out\DatabaseMapperGeneratedClasses". The folder is created if missing and an
         /// existing file of the same name is overwritten.
         /// </summary>
         public static void GenDataRowMapperClassesToPath(BaseCodeGenerator generator,GeneratedRowMapperDefinition definition, string path)
        {
            string code;
            try
            {
              code  = generator.GenerateDataRowMapperClass(definition);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            if (!string.IsNullOrEmpty(code))
            {
                try
                {
                    string projectPath = path + "DatabaseMapperGeneratedClasses";
                    DirectoryInfo folder = new DirectoryInfo(projectPath);
                    // The file name comes from ExplicitMapper.ToString(), while the class name
                    // inside comes from its DocumentName, and the path is joined with a backslash.
                    string localFileName = string.Format("{0}\\{1}.cs", projectPath, MappingGenerationNamesProvider.GetGeneratedFileName(definition.ExplicitMapper.ToString(), typeof(BaseEventMapperGeneratedClass)));

                    if (!folder.Exists)
                    {
                        folder.Create();
                    }

                    using (StreamWriter streamWriter = new StreamWriter(localFileName))
                    {
                        streamWriter.Write(code);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Couldn't save generated files", ex);
                    throw;
                }
            }
        }
        #endregion
        #endregion
    }
}
