/*
 * Turns a KPI statement tree into C# source text, one expression string at a time. The visitor
 * keeps a stack of contexts: each nested rendering pushes a child that copies its parent's flags,
 * writes into its own empty buffer, and is popped to get its text, which the caller then places
 * where it belongs. GetResult starts the walk and must run first, so that Append always has a
 * context to write to. Field operands are resolved through the row mapper and the delegates
 * generator, stored constants through the constant dictionary, and business-calendar functions
 * become null-guarded calls on _ccc.
 */
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration
{
    
    public class CodeVisitor : StatementVisitor
    {
        /// <summary>
        /// Stored constant definitions keyed by constant Id; a StoredConstant whose Id is missing
        /// here renders as nothing.
        /// </summary>
        private readonly Dictionary<Guid, ConstantDocument> _constantDefinitions;
        /// <summary>
        /// Supplies the derived fields that are inlined and the accessor text used to read an event
        /// field.
        /// </summary>
        private readonly BaseFieldsMappingDelegatesGenerator _delegatesGenerator;
        private readonly DataRowMapper _mapper;
        /// <summary>
        /// Callback run, if not null, each time a business-calendar function is rendered.
        /// </summary>
        private readonly Action _addField;

        public CodeVisitor(Dictionary<Guid, ConstantDocument> constantDefinitions, BaseFieldsMappingDelegatesGenerator delegatesGenerator, DataRowMapper mapper, Action addField)
        {
            _constantDefinitions = constantDefinitions;
            _delegatesGenerator = delegatesGenerator;
            _mapper = mapper;
            _addField = addField;
        }

        /// <summary>
        /// Maps each declared variable key, such as "object a0", to the expression text that
        /// determines it.
        /// </summary>
        private Dictionary<string, string> Variables = new Dictionary<string, string>();

        private List<string> VariablesExpressions = new List<string>();

        /// <summary>
        /// Rendering flags for one nesting level plus the buffer that level writes into.
        /// </summary>
        class VisitorContext
        {
            public ETypeKind _valueType;
            public bool _convert;
            public bool _useOperand;
            public StringBuilder _result = new StringBuilder();
            public bool _isExpression = true;

            /// <summary>
            /// Copies the parent's flags but not its buffer; with no parent, _isExpression is true
            /// and the other flags keep their default values.
            /// </summary>
            public VisitorContext(VisitorContext context)
            {
                if ( context != null )
                {
                    _convert = context._convert;
                    _valueType = context._valueType;
                    _useOperand = context._useOperand;
                    _isExpression = context._isExpression;
                }
            }
        }

        /// <summary>
        /// Top of the stack is the context that Append writes to; the bottom is the root pushed by
        /// GetResult.
        /// </summary>
        private Stack<VisitorContext> _result = new Stack<VisitorContext>();

        private void Append(string s)
        {
            _result.Peek()._result.Append(s);
        }

        private VisitorContext Push()
        {
            VisitorContext parent = null;
            if ( _result.Count > 0 )
            {
                parent = _result.Peek();
            }
            VisitorContext newContext = new VisitorContext(parent); 
            _result.Push(newContext);
            return newContext;
        }

        /// <summary>
        /// Removes the top context and returns its text; the caller decides whether that text is
        /// appended to the parent.
        /// </summary>
        private string Pop()
        {
            return _result.Pop()._result.ToString();
        }

        public override void Visit (DirectExpressionOperand operand)
        {
            Append(operand.GetValue());
        }

        /// <summary>
        /// Operators are written with a space on each side, so "a+b" becomes "a + b".
        /// </summary>
        protected override void OnOperator(Operator op)
        {
            Append(string.Format(" {0} ", op.CodeRepresentation));
        }
       

        public override void Visit(Operator op)
        {
            Append(string.Format(" {0} ", op.CodeRepresentation));
            
        }
        
        /// <summary>
        /// Emits a cast followed by the value, for example "(long)5" for an Int constant; the top
        /// context's _convert flag controls how the value is written.
        /// </summary>
        public override void Visit(Constant constant)
        {
            Append(string.Format("({0}){1}", GetCSharpTypeName(constant.ValueType), constant.GetValueRepresentation(_result.Peek()._convert)));
        }

        public override void Visit(StoredConstant constant)
        {
            if(_constantDefinitions.ContainsKey(constant.Constant.Id))
            {
                var constantDef = _constantDefinitions[constant.Constant.Id];
                string value = Constant.GetValueRepresentation(constantDef.Value, constantDef.Type, _result.Peek()._convert
                    , true , true);
                // A Directly constant inserts its raw Value text with no cast.
                if (constantDef.Directly)
                {
                    Append(constantDef.Value);
                    return;
                } 
                Append(string.Format("({0}){1}", GetCSharpTypeName(constantDef.Type), value));
            }
        }

        /// <summary>
        /// A derived field marked for internal calculation, matched by name against the field Id,
        /// is replaced by its own transformation expression rather than read from the row.
        /// </summary>
        public override void Visit(FieldOperand eventFieldOperand)
        {
            if (eventFieldOperand != null)
            {
                DerivedField derivedField = _delegatesGenerator.TransformationMappers.FirstOrDefault (
                    df => df.InternalCalculation && df.Name == eventFieldOperand.FieldId);
                if (derivedField != null)
                {
                    Visit(derivedField.TransformationExpression);
                    return;
                }
            }

            ElementMapper map = _mapper.FindElementMapper(eventFieldOperand);
            string fieldStatement = _delegatesGenerator.GetGetEventFieldOperand(map); 
            // With _isExpression false, the bare accessor text is emitted; the calendar helpers
            // use this to build "x != null" checks.
            if (_result.Peek()._isExpression)
            {
                // With _useOperand set, the value is wrapped as an Operand object, the form in
                // which arguments are passed to predefined functions.
                if (_result.Peek()._useOperand)
                {
                    Append(string.Format("new Operand({0})", fieldStatement));
                }
                else
                {
                    // An element with no declared type is treated as String; since String has no
                    // converter, it is cast, giving "(string)(accessor)".
                    ETypeKind type = map.RealElement.Type ?? ETypeKind.String;
                    var converter = ConvertFunction(type);
                    if(converter!=string.Empty)
                        Append(string.Format("{0}({1})", converter, fieldStatement));
                    else
                        Append(string.Format("({0})({1})", GetCSharpTypeName(type), fieldStatement));
                }
            }
            else
            {
                Append(fieldStatement);
            }
        }

        /// <summary>
        /// Only names known to PredefinedFunctionManager are accepted; any other name throws
        /// ServerException.
        /// </summary>
        public override void Visit(SQLFunctionOperand operand)
        {
            if (PredefinedFunctionManager.GetMethods().Contains(operand.Name))
            {
                ETypeKind type = PredefinedFunctionManager.Instance.GetFunctionTypeKind(operand.Name);
                string converter = ConvertFunction(type);
                var argList = new List<string>();
                // Each argument is rendered in its own context with _useOperand on, so field
                // arguments appear as "new Operand(...)".
                foreach(string argName in operand.Arguments)
                {
                    var context = Push();
                    context._isExpression = true;
                    context._useOperand = true;
                    Visit(operand[argName]);
                    argList.Add(Pop());
                }
                var methodStatement = string.Format("PredefinedFunctions.{0}({1})", operand.Name,
                    string.Join(", ", argList));
                if (!string.IsNullOrEmpty(converter))
                    Append(string.Format("{0}({1})", converter, methodStatement));
                else
                    Append(methodStatement);
            }
            else
                throw new ServerException("Predifined function " + operand.Name + " not found");
        }

        public override void Visit(NewVariableOperand newVariableOperand)
        {
            // Names grow with the dictionary count (a0, a1, ...), so each key is new and Add does
            // not hit a duplicate.
            string VariableName = "a" + Variables.Count;
            string key = "object " + VariableName;
            VariablesExpressions.Add(key);
            Variables.Add(key, "");
            Push();
            Visit(newVariableOperand.DeterminantStatement);
            string final = Pop();
            Variables[key] = final;

            // The determinant expression is also inlined in parentheses where the operand appears.
            Append("(" + final + ")");
        }

        public override void Visit(CalendarOperand operand)
        {
            Append($"DocumentProviderForCode.GetCalendar(\"{operand.Calendar.Name}\")");
        }

        /// <summary>
        /// Builds a chain of ternaries: two cases give "w1 ? t1 : w2 ? t2 : d", where d is the
        /// default statement.
        /// </summary>
        public override void Visit(ConditionalOperand conditionStatement)
        {
            foreach(ConditionalCase cs in conditionStatement.Cases)
            {
                // The condition is rendered in a child context with _useOperand on; the then and
                // default parts use the current context.
                Push()._useOperand = true;
                Visit(cs.WhenStatement);
                Append(Pop());
                Append(" ? ");
                Visit(cs.ThenStatement);
                Append(" : ");
            }
            if(conditionStatement.UseDefault)
            {
                Visit(conditionStatement.DefaultStatement);
            } else
            {
                // Without a default, the fallback is a Constant holding the default value of the
                // current context's _valueType.
                Visit(new Constant(TypeConversion.GetDefaultValue(_result.Peek()._valueType).ToString(), _result.Peek()._valueType));
            }
        }

        /// <summary>
        /// Reads ArgumentsStatements 0 to 2 as start, end and forced business date; the call runs
        /// only when all null checks hold, otherwise the result is default(double).
        /// </summary>
        public override void Visit(DateDiffBusinessFunctionOperand operand)
        {
            _addField?.Invoke();
            var nullConditions = new List<string>();

            var startExpression = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[0], ETypeKind.DateTime, nullConditions);
            var endExpression = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[1], ETypeKind.DateTime, nullConditions);
            var frequency = GetCustomCalendarFrequency(operand.Type);
            var forcedBusinessDate = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[2], ETypeKind.Text, nullConditions);

            var funcExpression = GetCustomCalendarFunctionCall("Calculate");
            Append(string.Format("({0} ? {1}({2}, {3}, {4}, {5}) : default(double))", string.Join(" && ", nullConditions), funcExpression, startExpression, endExpression, frequency, forcedBusinessDate));
        }

        /// <summary>
        /// Reads ArgumentsStatements 0 to 2 as interval count, begin date and forced business date;
        /// the result falls back to default(DateTime?) when a null check fails.
        /// </summary>
        public override void Visit(DateAddBusinessFunctionOperand operand)
        {
            _addField?.Invoke();
            var nullConditions = new List<string>();

            var frequency = GetCustomCalendarFrequency(operand.Type);
            // The interval count is rendered as a long expression and cast to int.
            var numberOfIntervals = "(int)" + GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[0], ETypeKind.Int, nullConditions);
            var beginDate = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[1], ETypeKind.DateTime, nullConditions);
            var forcedBusinessDate = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[2], ETypeKind.Text, nullConditions);

            var funcExpression = GetCustomCalendarFunctionCall("AddBusinessInterval");
            Append(string.Format("({0} ? {1}({2}, {3}, {4}, {5}) : default(DateTime?))", string.Join(" && ", nullConditions), funcExpression, beginDate, frequency, numberOfIntervals, forcedBusinessDate));
        }

        /// <summary>
        /// Reads two arguments, date and forced business date; when a null check fails the result
        /// is false.
        /// </summary>
        public override void Visit(IsBusinessDateFunctionOperand operand)
        {
            _addField?.Invoke();
            var nullConditions = new List<string>();

            var date = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[0], ETypeKind.DateTime, nullConditions);
            var forcedBusinessDate = GetCustomCalendarFunctionArgument(operand.ArgumentsStatements[1], ETypeKind.Text, nullConditions);
            // The Day type calls IsBusinessDay; every other type calls IsBusinessTime.
            var funcName = operand.Type == IsBusinessDateFunctionType.Day ? "IsBusinessDay" : "IsBusinessTime";
            var funcExpression = GetCustomCalendarFunctionCall(funcName);
            Append(string.Format("({0} ? {1}({2}, {3}) : false)", string.Join(" && ", nullConditions), funcExpression, date, forcedBusinessDate));
        }

        /// <summary>
        /// Renders the tested expression and each value in separate contexts, giving
        /// "PredefinedFunctions.IN(expr,v1, v2)" or NOTIN when IsNegative is set.
        /// </summary>
        public override void Visit(WhereInOperand operand)
        {
            Push();
            Visit(operand.Expression);
            string expr = Pop();
            List<string> values = new List<string>();
            foreach (MathExpression ex in operand.Values)
            {
                Push();
                Visit(ex);
                values.Add(Pop());
            }
            string funcName = operand.IsNegative ? "NOTIN" : "IN";
            Append(string.Format("PredefinedFunctions.{0}({1},{2})", funcName, expr, string.Join(", ", values)));
        }


        /// <summary>
        /// Int maps to long and Float to double; any type not listed becomes object.
        /// </summary>
        public string GetCSharpTypeName(ETypeKind dataType)
        {
            switch (dataType)
            {
                case ETypeKind.Bool:
                    return "bool";
                case ETypeKind.DateTime:
                    return "DateTime";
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

        /// <summary>
        /// Guid and String have no converter and return an empty string, which tells callers to use
        /// a cast instead.
        /// </summary>
        public string ConvertFunction(ETypeKind dataType)
        {
            switch (dataType)
            {
                case ETypeKind.Bool:
                    return "Convert.ToBoolean";
                case ETypeKind.DateTime:
                    return "Convert.ToDateTime";
                case ETypeKind.Float:
                    return "Convert.ToDouble";
                case ETypeKind.Int:
                    return "Convert.ToInt64";
                default:
                return string.Empty;
            }
        }

        /// <summary>
        /// The context pushed here is never popped, so it stays on the stack as the root; valueType
        /// is applied to it.
        /// </summary>
        internal string GetResult(BaseStatement parameters, ETypeKind valueType)
        {
            VisitorContext ctx = Push();
            ctx._valueType = valueType;
            // The root context gets no buffer from a parent, so all top-level Appends collect in
            // ctx._result.
            Visit(parameters);
            return ctx._result.ToString();
        }

        public override void Visit(NullOperand operand)
        {
            Append(" null ");
        }
        
        /// <summary>
        /// Yields the enum member name with a prefix, for example "Frequency.Day" if the value's
        /// name is Day.
        /// </summary>
        private static string GetCustomCalendarFrequency(DateDiffBusinessFunctionType type)
        {
            return "Frequency." + type;
        }

        private static string GetCustomCalendarFunctionCall(string functionName)
        {
            return string.Format("_ccc.{0}", functionName);
        }

        /// <summary>
        /// Renders the statement twice: once as bare accessor text for a "!= null" check added to
        /// nullConditions, and once as a converted value that is returned.
        /// </summary>
        private string GetCustomCalendarFunctionArgument(BaseStatement statement, ETypeKind kind, ICollection<string> nullConditions)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");
            // A null list skips the null check, and only the value expression is produced.
            if (nullConditions != null)
            {
                var nullStatementContext = Push();
                nullStatementContext._valueType = kind;
                nullStatementContext._useOperand = false;
                nullStatementContext._isExpression = false;
                Visit(statement);
                var nullCondition = string.Format("{0} != null", Pop());
                nullConditions.Add(nullCondition);
            }
            var context = Push();
            context._valueType = kind;
            context._useOperand = false;
            context._isExpression = true;

            Visit(statement);

            return Pop();
        }
    }
}
