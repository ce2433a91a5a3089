/*
 * Turns a statement tree into SQL text by visiting its nodes and appending each piece through one
 * spacing helper, while constants and custom parameters become either positional parameters or
 * inline literals. GetCondition builds the text; GetConditionParameters walks the same tree with
 * text output switched off and only collects parameters, so both must be run with the same
 * statement, Index and ConvertConstantsToParameters for the names to line up with the symbols in
 * the text. Per-call state (text, parameter list, collect flag, variables) is reset at the start
 * of each public call, so one instance serves one call at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Helper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// Writes a statement (join condition, data filter, derived field) as SQL text of an external
    /// database. Fields are written by the given delegate; constants become positional parameters
    /// (the template's parameter symbol), numbered from Index, unless ConvertConstantsToParameters
    /// is off, when they are written as literals. GetConditionParameters gives the parameters of
    /// a statement in the same order and numbering as GetCondition writes them.
    /// </summary>
    public class QueryConditionBuilder : StatementVisitorBase
    {
        /// <summary>
        /// Receives the connection, a field operand's table alias and its field id, and returns the
        /// SQL text written for that field.
        /// </summary>
        public delegate string ProcessEventFieldOperandDelegate(ConnectionInformation information, string tableFieldPath, string name);

        /// <summary>
        /// Parameter names are this template plus a running number; with Index 3 the first constant
        /// becomes conditionParameter3.
        /// </summary>
        private const string ParameterNameTemplate = "conditionParameter{0}";

        private readonly ConnectionInformation _information;
        private readonly ExternalQueryTemplate _template;
        private readonly ProcessEventFieldOperandDelegate _fieldOperand;
        /// <summary>
        /// The constants lookup is only evaluated when a stored constant is visited; a null Lazy
        /// makes every stored constant write its not-found text.
        /// </summary>
        private readonly Lazy<Dictionary<Guid, ConstantDocument>> _constants;
        private readonly List<Parameter> _parameters;
        /// <summary>
        /// Variable names mapped to their defining statements, filled as NewVariableOperand nodes
        /// are visited and cleared on every public call.
        /// </summary>
        private readonly Dictionary<string, BaseStatement> _variables = new Dictionary<string, BaseStatement>();

        private StringBuilder _text;
        private List<SQLParameter> _sqlParameters;
        /// <summary>
        /// When set, Append drops all text but AddParameter still records parameters, which is how
        /// GetConditionParameters collects them without building SQL.
        /// </summary>
        private bool _collectOnly;

        public QueryConditionBuilder(ConnectionInformation information, ExternalQueryTemplate template, ProcessEventFieldOperandDelegate fieldOperand,
            Lazy<Dictionary<Guid, ConstantDocument>> constants, List<Parameter> parameters)
        {
            if (information == null) throw new ArgumentNullException("information");
            if (template == null) throw new ArgumentNullException("template");

            _information = information;
            _template = template;
            // The field writer may be null; only visiting a field operand then fails.
            _fieldOperand = fieldOperand;
            _constants = constants;
            // A null parameter list makes every custom query parameter fall back to its
            // representation.
            _parameters = parameters ?? new List<Parameter>();
            ConvertConstantsToParameters = true;
        }

        /// <summary>
        /// Constants become parameters (true, the default) or literals.
        /// </summary>
        public bool ConvertConstantsToParameters { get; set; }

        /// <summary>
        /// Type of the field the statement computes (for a derived field), if any.
        /// </summary>
        public ETypeKind? FieldType { get; set; }

        /// <summary>
        /// Number of the first parameter GetCondition names.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The statement as SQL text; empty for no statement.
        /// </summary>
        public string GetCondition(BaseStatement statement)
        {
            // GetCondition does not reset Index, so parameters are numbered from whatever Index
            // the caller last set, including one left by GetConditionParameters.
            _text = new StringBuilder();
            _sqlParameters = new List<SQLParameter>();
            _collectOnly = false;
            _variables.Clear();
            if (statement != null && !StatementHelper.IsEmpty(statement))
            {
                Visit(statement);
            }
            return _text.ToString().Trim();
        }

        /// <summary>
        /// The parameters the statement's constants become, named from index on; index moves past
        /// them.
        /// </summary>
        public List<SQLParameter> GetConditionParameters(BaseStatement statement, ref int index)
        {
            _text = new StringBuilder();
            _sqlParameters = new List<SQLParameter>();
            _collectOnly = true;
            _variables.Clear();
            Index = index;
            // With ConvertConstantsToParameters off every constant is a literal, so nothing is
            // visited and the list comes back empty.
            if (statement != null && !StatementHelper.IsEmpty(statement) && ConvertConstantsToParameters)
            {
                Visit(statement);
            }
            // With index 3 and two constants the names are conditionParameter3 and
            // conditionParameter4, and index leaves at 5 for the next statement's parameters.
            index += _sqlParameters.Count;
            return _sqlParameters;
        }

        /// <summary>
        /// The parameters named from 0 on.
        /// </summary>
        public List<SQLParameter> GetConditionParameters(BaseStatement statement)
        {
            int index = 0;
            return GetConditionParameters(statement, ref index);
        }

        public override void Visit(MathExpression mathExpression)
        {
            // Nested expressions keep their own precedence.
            bool nested = _text.Length > 0 && mathExpression.ExpressionElements.Count > 1;
            // The outermost expression is never wrapped because the text is still empty, and a
            // single-element expression needs no brackets.
            if (nested) Append("(");
            base.Visit(mathExpression);
            if (nested) Append(")");
        }

        public override void Visit(Operator op)
        {
            Append(op.SqlRepresentation);
        }

        public override void Visit(Constant constant)
        {
            if (constant == null) throw new ArgumentNullException("constant");

            object value = constant.GetValue();
            // Parameters carry the constant's value type converted to a DbType; literals go
            // through GetLiteral's quoting rules.
            if (ConvertConstantsToParameters)
            {
                AddParameter(value, TypeConversion.ConvertToDbType(constant.ValueType));
            }
            else
            {
                Append(GetLiteral(value));
            }
        }

        public override void Visit(StoredConstant constant)
        {
            ConstantDocument document;
            // A missing lookup, a missing constant reference or an unknown id all write a quoted
            // not-found message into the SQL rather than failing.
            if (_constants == null || constant.Constant == null || !_constants.Value.TryGetValue(constant.Constant.Id, out document))
            {
                Append(GetLiteral(string.Format("Constant {0} not found", constant.Constant == null ? null : constant.Constant.Name)));
                return;
            }
            if (document.Directly)
            {
                // A Directly constant's value is pasted into the SQL as is, unquoted and not
                // parameterised, even when ConvertConstantsToParameters is on.
                Append(document.Value);
            }
            else if (ConvertConstantsToParameters)
            {
                // Non-direct stored constants always become string parameters, whatever their text
                // holds.
                AddParameter(document.Value, DbType.String);
            }
            else
            {
                Append(GetLiteral(document.Value));
            }
        }

        public override void Visit(FieldOperand eventFieldOperand)
        {
            if (_fieldOperand == null)
            {
                throw new InvalidOperationException("No field writer given.");
            }
            // Output is whatever the delegate returns; a null or empty result writes nothing.
            Append(_fieldOperand(_information, eventFieldOperand.TableAlias, eventFieldOperand.FieldId));
        }

        public override void Visit(CustomQueryParameterOperand customQueryParameter)
        {
            CustomQueryParameter parameter = customQueryParameter.Parameter;
            if (parameter == null)
            {
                return;
            }
            // Only a Parameter-type custom parameter with a matching Parameter in the list uses
            // that parameter's default value; an unmatched one falls through to its
            // representation.
            if (parameter.QueryParameterType == ECustomQueryParameter.Parameter && parameter.Parameter != null)
            {
                Parameter document = _parameters.FirstOrDefault(item => item.Id == parameter.Parameter.Id);
                if (document != null)
                {
                    if (ConvertConstantsToParameters)
                    {
                        AddParameter(document.DefaultValue, TypeConversion.ConvertToDbType(document.ValueType));
                    }
                    else
                    {
                        Append(GetLiteral(document.DefaultValue));
                    }
                    return;
                }
            }
            // Dates of the load and fields of another source stay as their representation; the
            // query's parameters replace it later.
            Append(parameter.Representation);
        }

        public override void Visit(SQLFunctionOperand sqlFunction)
        {
            SQLFunctionDefinition definition;
            string name = sqlFunction.Name;
            // A function the template defines with a local analog is written under that name;
            // otherwise the statement's own name is kept.
            if (_template.FunctionDefinitions.TryGetValue(sqlFunction.Name, out definition) && !string.IsNullOrEmpty(definition.LocalAnalog))
            {
                name = definition.LocalAnalog;
            }
            Append(name);
            Append("(");
            bool first = true;
            // Only positions present in both the argument list and the argument statements are
            // written.
            int count = Math.Min(sqlFunction.Arguments.Count, sqlFunction.ArgumentsStatements.Count);
            for (int i = 0; i < count; i++)
            {
                BaseStatement argument = sqlFunction.ArgumentsStatements[i];
                // Empty arguments are skipped without leaving a comma; with Append's spacing the
                // output reads like "NAME (a, b)".
                if (argument == null || StatementHelper.IsEmpty(argument))
                {
                    continue;
                }
                if (!first) Append(",");
                first = false;
                Visit(argument);
            }
            Append(")");
        }

        public override void Visit(DirectExpressionOperand operand)
        {
            EDatabaseType databaseType = _information.DatabaseType;
            // The value for the connection's database type wins, failing that the one with no
            // database type; with neither, nothing is written.
            var value = operand.Values.FirstOrDefault(pair => pair.First == databaseType) ?? operand.Values.FirstOrDefault(pair => pair.First == null);
            if (value != null)
            {
                Append(value.Second);
            }
        }

        public override void Visit(NewVariableOperand newVariableOperand)
        {
            // A later assignment of the same name replaces the earlier statement for later uses.
            _variables[newVariableOperand.Name] = newVariableOperand.DeterminantStatement;
            Visit(newVariableOperand.DeterminantStatement);
        }

        public override void Visit(KnownVariable knownVariable)
        {
            // A variable is written out again where it is used.
            BaseStatement statement;
            // An unknown variable name writes nothing; constants in a variable used twice become
            // parameters at each use, in the same order in both public methods.
            if (_variables.TryGetValue(knownVariable.Name, out statement))
            {
                Visit(statement);
            }
        }

        public override void Visit(ConditionalOperand operand)
        {
            if (operand == null) throw new ArgumentNullException("operand");

            // Output takes the form "CASE WHEN c THEN v ELSE d END", with ELSE only when
            // UseDefault is set.
            Append("CASE");
            foreach (var caseItem in operand.Cases)
            {
                Append("WHEN");
                Visit(caseItem.WhenStatement);
                Append("THEN");
                Visit(caseItem.ThenStatement);
            }
            if (operand.UseDefault)
            {
                Append("ELSE");
                Visit(operand.DefaultStatement);
            }
            Append("END");
        }

        private void AddParameter(object value, DbType type)
        {
            // Numbering continues from Index by the count collected so far in this call, and a
            // null value is sent as DBNull.
            var parameter = new SQLParameter(string.Format(ParameterNameTemplate, Index + _sqlParameters.Count), value ?? DBNull.Value, type);
            _sqlParameters.Add(parameter);
            // The text only gets the template's parameter symbol, so the SQL relies on parameters
            // being bound in collection order.
            Append(_template.ParameterSymbol);
        }

        private void Append(string text)
        {
            // Null or empty text is dropped, so operands that produce nothing leave no stray
            // space.
            if (_collectOnly || string.IsNullOrEmpty(text))
            {
                return;
            }
            // A space separates pieces except after an opening bracket and before a closing
            // bracket or comma, giving e.g. "(a + b)" and "a, b".
            if (_text.Length > 0 && _text[_text.Length - 1] != '(' && text != ")" && text != ",")
            {
                _text.Append(' ');
            }
            _text.Append(text);
        }

        /// <summary>
        /// A value written into the SQL text: strings and dates quoted, numbers in invariant form,
        /// booleans as 1/0.
        /// </summary>
        private string GetLiteral(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return _template.NullRepresentation;
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is DateTime)
            {
                // Dates are written to whole seconds in a fixed yyyy-MM-dd HH:mm:ss form;
                // milliseconds are dropped.
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            // Numbers use the invariant culture, so 1.5 stays "1.5" under a comma-decimal culture;
            // Guids are excluded so they fall through and get quoted.
            if (value is IFormattable && !(value is Guid))
            {
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            // Everything else is quoted with embedded quotes doubled, so it's becomes 'it''s'.
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
}
