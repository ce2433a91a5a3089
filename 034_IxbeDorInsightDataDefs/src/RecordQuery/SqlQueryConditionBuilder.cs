/*
 * Translates a tree of KPI statements into a single SQL code object by visiting each node and
 * pushing the SQL pieces it produces onto a stack. Composite nodes open a block by pushing a null
 * marker and visit their children. They then pop everything back to the marker in original order
 * and combine those pieces into one object, such as a math expression, a function call or a CASE.
 * Field operands are resolved to columns through the alias-to-table dictionary given at
 * construction, and stored constants through a lazily loaded lookup. Constants become numbered SQL
 * parameters by default, and the parameter list and variable map persist for the life of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Helper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs.RecordQuery;

public class SqlQueryConditionBuilder : StatementVisitor, ISqlVisitor
{
    #region Constructors

    /// <summary>
    /// document maps a table alias to its table definition, which is used to look up fields, paired
    /// with the SQL table that columns are bound to. constants is read only when a stored constant
    /// is visited, so its loading is deferred until then.
    /// </summary>
    public SqlQueryConditionBuilder(Dictionary<string, Pair<IDBTable, SqlTable>> document,
        Lazy<Dictionary<Guid, ConstantDocument>> constants)
    {
        _document = document;
        _storedConstants = constants;
    }

    #endregion

    #region Properties

    /// <summary>
    /// When true, plain constants add nothing to the output, leaving only the other operands.
    /// </summary>
    public bool OnlyParameterDocument
    {
        get => _onlyParameterDocument;
        set => _onlyParameterDocument = value;
    }

    /// <summary>
    /// Defaults to true; when false, constants are written inline as SqlConstant values instead of
    /// parameters.
    /// </summary>
    public bool ConvertConstantsToParameters
    {
        set => _convertConstantsToParameters = value;
    }


    public bool UseUnicodeForConstant
    {
        get => _useUnicodeForConstant;
        set => _useUnicodeForConstant = value;
    }

    public ETypeKind FieldType
    {
        get => _fieldType;
        set => _fieldType = value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Wraps the whole visit in one block and returns its first piece. A statement that emits
    /// nothing makes First throw InvalidOperationException, and a statement that emits several
    /// top-level pieces returns only the first of them.
    /// </summary>
    public ISqlCode GetSqlExpression(BaseStatement statement)
    {
        BeginBlock();
        Visit(statement);
        return EndBlock().First();
    }

    public override void Visit(MathExpression mathExpression)
    {
        BeginBlock();
        base.Visit(mathExpression);
        var parts = EndBlock();
        // A single operand is passed through unwrapped. Otherwise operands and operators are
        // combined in order, and each piece must be an ISqlOperand or Cast throws
        // InvalidCastException.
        if (parts.Length == 1)
        {
            Add(parts[0]);
        }
        else
        {
            var combined = new SqlMathExpression(parts.Cast<ISqlOperand>().ToArray());
            Add(combined);
        }
    }

    public override void Visit(SQLFunctionOperand sqlFunction)
    {
        VisitFunction(sqlFunction);
    }

    private void VisitFunction(FunctionOperand operand)
    {
        BeginBlock();
        // The function object is pushed first and its Arguments list is filled in afterwards, so
        // the outer block ends up holding just this one object.
        var funExpr = new SqlFunction(operand.Name, Array.Empty<ISqlExpression>());
        Add(funExpr);
        for (var i = 0; i < operand.Arguments.Count; i++)
        {
            var argument = operand.ArgumentsStatements[i];
            // Null or empty argument statements are left out, so the emitted call then has fewer
            // arguments than the operand has positions.
            if (argument == null || StatementHelper.IsEmpty(argument))
            {
                continue;
            }

            // Each argument is visited in its own block and only its first piece is kept; any
            // further pieces of that argument are dropped.
            BeginBlock();
            Visit(argument);
            var argumentCode = EndBlock();
            funExpr.Arguments.Add((ISqlExpression)argumentCode.First());
        }

        Add(EndBlock().First());
    }

    protected override void OnOperator(Operator element)
    {
        Add(ToSqlOperator(element.OperatorType));
    }

    public override void Visit(DirectExpressionOperand operand)
    {
        Add(new SqlDirectExpression(operand.GetValue()));
    }

    public override void Visit(Constant constant)
    {
        if (constant == null)
        {
            throw new ArgumentNullException("constant");
        }

        if (_onlyParameterDocument)
        {
            return;
        }

        var value = constant.GetValue();
        if (_convertConstantsToParameters)
        {
            var dbType = TypeConversion.ConvertToDbType(constant.ValueType);
            // Names are numbered from the count of parameters collected so far: the first becomes
            // @conditionParameter1 and the second @conditionParameter2. Numbering continues across
            // later GetSqlExpression calls on the same instance.
            var paramName = string.Format(ParameterTemplate, _sqlParameters.Count + 1);
            var param = new SqlParam(paramName, value, dbType);
            _sqlParameters.Add(param);
            Add(param);
        }
        else
        {
            var dbType = TypeConversion.ConvertToDbType(constant.ValueType);
            Add(new SqlConstant(dbType, value));
        }
    }

    public override void Visit(FieldOperand eventFieldOperand)
    {
        // A field whose alias or id is not in the document adds nothing, so the surrounding
        // expression is built without it.
        if (_document.ContainsKey(eventFieldOperand.TableAlias))
        {
            var tableDocument = _document[eventFieldOperand.TableAlias].First;
            if (tableDocument != null && tableDocument.ContainsField(eventFieldOperand.FieldId))
            {
                var document = tableDocument.GetFieldById(eventFieldOperand.FieldId);
                // The column is bound to the alias's SqlTable under the field's database name and
                // is typed DbType.Object.
                Add(
                    new SqlColumn(_document[eventFieldOperand.TableAlias].Second, document.DBName, System.Data.DbType.Object,
                        true));
            }
        }
    }


    public override void Visit(NewVariableOperand newVariableOperand)
    {
        // Dictionary.Add throws ArgumentException when a variable name is defined twice on the
        // same instance. The defining statement is emitted here and emitted again at each later
        // reference.
        _variablesMap.Add(newVariableOperand.Name, newVariableOperand.DeterminantStatement);
        Visit(newVariableOperand.DeterminantStatement);
    }

    public override void Visit(KnownVariable knownVariable)
    {
        // A reference is expanded by visiting the stored defining statement again, so its SQL is
        // inlined at every use; an unknown name adds nothing.
        if (_variablesMap.ContainsKey(knownVariable.Name))
        {
            Visit(_variablesMap[knownVariable.Name]);
        }
    }

    public override void Visit(ConditionalOperand operand)
    {
        if (operand == null)
        {
            throw new ArgumentNullException("operand");
        }

        var conditionalExpr = new SqlCase();
        // The CASE object is pushed before its branches are built and is filled in place, so it
        // sits in the enclosing block where the operand appeared.
        Add(conditionalExpr);
        foreach (var caseItem in operand.Cases)
        {
            BeginBlock();
            Visit(caseItem.WhenStatement);
            // FirstOrDefault lets a WHEN or THEN that emits nothing become a null entry instead of
            // throwing.
            var whenExpression = EndBlock().FirstOrDefault();
            BeginBlock();
            Visit(caseItem.ThenStatement);
            var thenExpression = EndBlock().FirstOrDefault();
            conditionalExpr.Cases.Add(new KeyValuePair<ISqlExpression, ISqlExpression>((ISqlExpression)whenExpression,
                (ISqlExpression)thenExpression));
        }

        // The ELSE branch is built only when UseDefault is set; otherwise Else is left untouched.
        if (operand.UseDefault)
        {
            BeginBlock();
            Visit(operand.DefaultStatement);
            conditionalExpr.Else = (ISqlExpression)EndBlock().FirstOrDefault();
        }
    }

    public override void Visit(StoredConstant constant)
    {
        // Reading Value here triggers the lazy load on the first stored constant visited. A
        // missing id does not throw; it emits a string constant naming the constant, so the
        // problem appears in the generated SQL text.
        if (!_storedConstants.Value.ContainsKey(constant.Constant.Id))
        {
            Add(new SqlConstant($"Constant {constant.Constant.Name} not found"));
            return;
        }

        var constantDocument = _storedConstants.Value[constant.Constant.Id];
        // Constants marked Directly are inserted as raw SQL text; all others are inserted as a
        // literal value.
        var ex = constantDocument.Directly
            ? new SqlDirectExpression(constantDocument.Value)
            : (ISqlExpression)new SqlConstant(constantDocument.Value);

        Add(ex);
    }

    protected void Add(ISqlCode value)
    {
        // Null cannot be pushed because null is reserved as the block marker that EndBlock stops
        // on.
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }

        _stack.Push(value);
    }

    /// <summary>
    /// The null pushed here marks where the block starts. Every BeginBlock must be paired with one
    /// EndBlock, or later blocks collect the wrong pieces.
    /// </summary>
    protected void BeginBlock()
    {
        _stack.Push(null);
    }

    protected ISqlCode[] EndBlock()
    {
        var blockCode = new List<ISqlCode>(_stack.Count);
        ISqlCode item;
        // Pops until the marker, which is consumed as well. Popping yields the newest piece first,
        // so the list is reversed to restore emit order. Example: pushes of null, a, +, b return
        // a, +, b. With no marker left, Pop throws InvalidOperationException once the stack is
        // empty.
        while ((item = _stack.Pop()) != null)
        {
            blockCode.Add(item);
        }

        blockCode.Reverse();
        return blockCode.ToArray();
    }

    #endregion

    #region Converters

    public static ISqlOperand ToSqlOperator(EOperatorType value)
    {
        switch (value)
        {
            case EOperatorType.Addition:
                return SqlOperator.Add;
            case EOperatorType.Subtraction:
                return SqlOperator.Subtract;
            case EOperatorType.Multiplication:
                return SqlOperator.Multiply;
            case EOperatorType.Division:
                return SqlOperator.Divide;
            case EOperatorType.LeftBracket:
                return SqlOperator.LeftBracket;
            case EOperatorType.RightBracket:
                return SqlOperator.RightBracket;
            case EOperatorType.And:
                return SqlOperator.And;
            case EOperatorType.Or:
                return SqlOperator.Or;
            case EOperatorType.Not:
                return SqlOperator.Not;
            case EOperatorType.Equal:
                return SqlOperator.Equal;
            case EOperatorType.NotEqual:
                return SqlOperator.NotEqual;
            case EOperatorType.GreaterThan:
                return SqlOperator.Greater;
            case EOperatorType.LessThan:
                return SqlOperator.Less;
            case EOperatorType.IsNull:
                return SqlOperator.IsNull;
            case EOperatorType.IsNotNull:
                return SqlOperator.IsNotNull;
            case EOperatorType.GreaterOrEqual:
                return SqlOperator.GreaterOrEqual;
            case EOperatorType.LessOrEqual:
                return SqlOperator.LessOrEqual;
        }

        // Any operator type not listed throws ArgumentOutOfRangeException instead of producing
        // SQL.
        throw new ArgumentOutOfRangeException(nameof(value), value,
            "Unsupported EOperatopType value.");
    }

    #endregion

    #region Fields

    #region Constants

    #region Delegates

    public delegate string ProcessEventFieldOperandDelegate(ConnectionInformation information, string tableFieldPath,
        string name);

    #endregion

    #endregion

    private readonly Dictionary<string, Pair<IDBTable, SqlTable>> _document;
    private const string ParameterTemplate = "@conditionParameter{0}";
    private readonly Lazy<Dictionary<Guid, ConstantDocument>> _storedConstants;

    /// <summary>
    /// Parameters collected from constants; nothing in this class clears the list, which is why
    /// numbering carries across calls.
    /// </summary>
    private List<SqlParam> _sqlParameters = new();

    private Stack<ISqlCode> _stack = new();
    private bool _convertConstantsToParameters = true;
    private ETypeKind _fieldType;

    private bool _onlyParameterDocument;
    /// <summary>
    /// Variable definitions by name, kept for the life of the instance.
    /// </summary>
    private readonly Dictionary<string, BaseStatement> _variablesMap = new();
    private bool _useUnicodeForConstant;

    #endregion
}
