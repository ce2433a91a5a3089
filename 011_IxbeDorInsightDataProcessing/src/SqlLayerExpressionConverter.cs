/*
 * Base converter that turns a statement tree into SQL-layer nodes by pushing them onto a shared
 * Stack while the base visitor walks the tree. A composite element opens a block, lets the base
 * visit push its children, then closes the block and pushes one node built from what the block
 * collected, so nesting follows the tree. Leaf operands push a constant, NULL, raw SQL text, a
 * column or resolved code. The virtual hooks supply tables, column names, KPI code and custom
 * parameters. Their defaults return null or empty, which the verify helpers turn into exceptions,
 * so a subclass must override the hooks for each operand kind it accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    public abstract class SqlLayerExpressionConverter : CommonStatementVisitor<ISqlCode>
    {
        protected SqlLayerExpressionConverter(
            Project project = null, string locale = null,
            IEnumerable<KeyValuePair<string, ISqlCode>> variables = null,
            IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
            : base(project, locale, variables, parameterValues) 
        { }

        /// <summary>
        /// Empty by default, so VerifyTableAndDbName rejects any field or property until a subclass
        /// maps ids to column names.
        /// </summary>
        protected virtual string GetDbName(string dimensionId) => string.Empty;

        protected virtual SqlTable GetTable(FieldOperand operand) => null;

        protected virtual SqlTable GetTable(ProcessPropertyOperand operand) => null;

        protected virtual ISqlCode GetExpression(AnotherKPIOperand operand) => null;

        protected virtual ISqlCode GetCustomParameter(CustomQueryParameterOperand operand) => null;

        /// <summary>
        /// Null means no hook supplied a value for this element kind, and it is reported as a
        /// not-supported error.
        /// </summary>
        protected static void VerifyValue(object value, BaseExpressionElement element)
        {
            if (value == null)
                throw NotSupported(element);
        }

        protected static void VerifyTableAndDbName(SqlTable table, string dbname, BaseExpressionElement element, string fieldKey)
        {
            // The table is checked first, so a missing table reports not-supported even when the
            // name is also missing.
            VerifyValue(table, element);

            if (string.IsNullOrEmpty(dbname))
                throw new InvalidOperationException($"DbName for key \"{fieldKey}\" in operand \"{element}\" is not initialized.");
        }

        public override void Visit(MathExpression mathExpression)
        {
            // Operators and operands pushed by the nested visits land in this block in order and
            // become the parts of one SqlMathExpression.
            Stack.BeginBlock();
            base.Visit(mathExpression);
            var mexpr = new SqlMathExpression(Stack.EndBlock<ISqlOperand>());
            Stack.Add(mexpr);
        }

        public override void Visit(SQLFunctionOperand sqlFunction)
        {
            if (sqlFunction == null)
                throw new ArgumentNullException(nameof(sqlFunction));

            Stack.BeginBlock();
            base.Visit(sqlFunction);
            // Each function argument is whatever its own visit pushed, taken in order.
            var operands = Stack.EndBlock<ISqlExpression>();
            var function = new SqlFunction(sqlFunction.Name, operands);
            Stack.Add(function);
        }

        public override void Visit(RFunctionOperand rFunction)
        {
            // R functions have no SQL form here, so any statement that contains one cannot be
            // converted.
            throw NotSupported(rFunction);
        }

        public override void Visit(Operator op)
        {
            if (op == null)
                throw new ArgumentNullException(nameof(op));

            // The operator is pushed on its own and only gains meaning inside the block of the
            // enclosing math expression.
            var sqlOp = op.OperatorType.ToSqlOperator();
            Stack.Add(sqlOp);
        }

        public override void Visit(NullOperand operand)
        {
            Stack.Add(SqlShadowCopy.ShadowCopy(SqlExtensions.Null));
        }

        public override void Visit(Constant constant)
        {
            if (constant == null)
                throw new ArgumentNullException(nameof(constant));

            // The database type comes from the constant's declared value type, not from the
            // runtime value.
            var value = new SqlConstant(constant.ValueType.ToDbType(), constant.GetValue());
            Stack.Add(value);
        }

        public override void Visit(StoredConstant constant)
        {
            if (constant == null)
                throw new ArgumentNullException(nameof(constant));

            if (constant.Constant == null)
                throw new ArgumentException($"{nameof(constant)}.{nameof(constant.Constant)} == null", nameof(constant));

            if (constant.Constant.Document == null)
                throw new ArgumentException($"{nameof(constant)}.{nameof(constant.Constant)}.{nameof(constant.Constant.Document)} == null", nameof(constant));

            var document = constant.Constant.Document;
            // The stored document's value is localized through the visitor state before it is
            // used.
            var value = State.Localize(document);

            ISqlExpression sqlExpression;
            // Directly marks the value as raw SQL text that is inserted as is; otherwise it
            // becomes a typed constant of the document's type.
            if (!document.Directly)
            {
                var constValue = new SqlConstant(document.Type.ToDbType(), value);
                sqlExpression = constValue;
            }
            else
            {
                var directExpr = new SqlDirectExpression(value); 
                sqlExpression = directExpr;
            }
            Stack.Add(sqlExpression);
        }

        public override void Visit(DirectExpressionOperand operand)
        {
            if (operand == null)
                throw new ArgumentNullException(nameof(operand));

            var directExpr = new SqlDirectExpression(operand.Values);
            Stack.Add(directExpr);
        }

        public override void Visit(FieldOperand eventFieldOperand)
        {
            if (eventFieldOperand == null)
                throw new ArgumentNullException(nameof(eventFieldOperand));

            // The table comes from the overridable hook and the column name from the mapping of
            // FieldId; both must be present.
            var table = this.GetTable(eventFieldOperand);
            var dbname = this.GetDbName(eventFieldOperand.FieldId);
            VerifyTableAndDbName(table, dbname, eventFieldOperand, eventFieldOperand.FieldId);

            var col = new SqlColumn(table, dbname, System.Data.DbType.Object, true);
            Stack.Add(col);
        }

        public override void Visit(AnotherKPIOperand anotherMetricOperand)
        {
            if (anotherMetricOperand == null)
                throw new ArgumentNullException(nameof(anotherMetricOperand));

            var code = this.GetExpression(anotherMetricOperand);
            // Covers subclasses whose hook returns null instead of throwing.
            VerifyValue(code, anotherMetricOperand);
            Stack.Add(code);
        }

        public override void Visit(ProcessPropertyOperand processPropertyOperand)
        {
            if (processPropertyOperand == null)
                throw new ArgumentNullException(nameof(processPropertyOperand));

            // Same path as FieldOperand, but it goes through the ProcessPropertyOperand overload
            // of GetTable and uses PropertyId.
            var table = this.GetTable(processPropertyOperand);
            var dbname = this.GetDbName(processPropertyOperand.PropertyId);
            VerifyTableAndDbName(table, dbname, processPropertyOperand, processPropertyOperand.PropertyId);

            var col = new SqlColumn(table, dbname, System.Data.DbType.Object, true);
            Stack.Add(col);
        }

        public override void Visit(CustomQueryParameterOperand customQueryParameter)
        {
            if (customQueryParameter == null)
                throw new ArgumentNullException(nameof(customQueryParameter));

            var param = customQueryParameter.Parameter;
            // Stored parameters are read from the supplied parameter values right away; the
            // other types are left to the subclass, which must return a value or conversion fails.
            if (param.QueryParameterType == ECustomQueryParameter.Parameter)
            {
                if (param.Parameter == null)
                    throw new ArgumentException("Reference to the Parameter document is empty.", nameof(customQueryParameter));

                // The value is looked up by the parameter's Id and Name; a null result is emitted
                // as SQL NULL rather than as a typed constant.
                var parameterValue = State.GetParameterValue(param.Parameter.Id, param.Parameter.Name, customQueryParameter);

                var value = parameterValue == null ? (ISqlExpression)SqlShadowCopy.ShadowCopy(SqlExtensions.Null) : new SqlConstant(parameterValue);
                Stack.Add(value);
            }
            else
            {
                var value = this.GetCustomParameter(customQueryParameter);
                VerifyValue(value, customQueryParameter);
                Stack.Add(value);
            }
        }

        public override void Visit(ConditionalOperand conditionalOperand)
        {
            if (conditionalOperand == null)
                throw new ArgumentNullException(nameof(conditionalOperand));

            Stack.BeginBlock();
            base.Visit(conditionalOperand);
            var operands = Stack.EndBlock<ISqlExpression>();
            // With UseDefault, the last operand is the default value and the rest are
            // condition/result pairs; for example, [c1, r1, c2, r2, d] gives the pairs (c1, r1)
            // and (c2, r2) with default d.
            var partOperands = conditionalOperand.UseDefault ? new ArraySegment<ISqlExpression>(operands, 0, operands.Length - 1) : new ArraySegment<ISqlExpression>(operands);
            var caseBase = new SqlCase(conditionalOperand.UseDefault ? operands[operands.Length - 1] : null, Parting(partOperands));
            Stack.Add(caseBase);

            KeyValuePair<ISqlExpression, ISqlExpression>[] Parting(IReadOnlyList<ISqlExpression> input)
            {
                // Pairs are taken two at a time; with an odd count such as three operands, one
                // pair is built and the last operand is dropped.
                var result = new KeyValuePair<ISqlExpression, ISqlExpression>[input.Count / 2];
                for (var i = 0; i < input.Count - 1; i += 2)
                {
                    result[i / 2] = new KeyValuePair<ISqlExpression, ISqlExpression>(input[i], input[i + 1]);
                }

                return result;
            }
        }

        public override void Visit(CalendarOperand calendarOperand)
        {
            // Calendar operands have no conversion here and always throw.
            throw NotSupported(calendarOperand);
        }

        public override void Visit(WhereInOperand operand)
        {
            if (operand == null)
                throw new ArgumentNullException(nameof(operand));

            Stack.BeginBlock();
            base.Visit(operand);
            var operands = Stack.EndBlock<ISqlExpression>();
            // The first operand is the tested expression and the rest form the value list; the SQL
            // Server dialect is fixed, and IsNegative selects the negated test.
            var src = operands.First();
            var values = operands.Skip(1);
            var inExpr = SqlOperator.GetIn(src, values, EDatabaseType.MS_SQL_Server, operand.IsNegative).ToSqlMath();
            Stack.Add(inExpr);
        }
    }
}
