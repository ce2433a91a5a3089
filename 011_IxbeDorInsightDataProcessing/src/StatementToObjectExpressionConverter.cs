/*
 * Turns a statement tree, made of infix math expressions, operands, function calls and process
 * filters, into an ObjectExpression tree. The class is a visitor: Convert starts a fresh state for
 * the root, ProcessBaseExpressionElement dispatches each element, and the Visit methods push
 * finished expressions. Infix sequences are reduced with an operand stack and an operator stack,
 * using operator priority and brackets. Every nested statement, such as a function argument or a
 * case branch, is converted in its own VisitorState on the shared StateStack, so it never touches
 * the enclosing stacks. Operands that refer to documents need the Project, ObjectId or Document
 * given to the constructor, and throw when that context is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Holds mutable conversion state in State, so one instance converts one tree at a time; the
  /// Visit methods are explicit interface members and are reached through
  /// ProcessBaseExpressionElement or Accept double dispatch.
  /// </summary>
  public sealed class StatementToObjectExpressionConverter : IStatementVisitor
  {
    #region Свойства

    /// <summary>
    /// Stack of per-subtree states; the top entry is the expression currently being reduced, and it
    /// is empty between Convert calls when conversion succeeds.
    /// </summary>
    private StateStack State { get; } = new StateStack();

    /// <summary>
    /// Needed only by operands that look up documents or the source id; stays null when not
    /// supplied, and GetProject then throws.
    /// </summary>
    private Project Project { get; }

    /// <summary>
    /// Identifies the document that owns the statement; operands like fields, process properties
    /// and instance filters read it and check its ObjectType.
    /// </summary>
    private ObjectId? ObjectId { get; }

    /// <summary>
    /// When set, GetDocument returns this object for any lookup whose requested type it implements,
    /// instead of asking the project.
    /// </summary>
    private IDBMappingDocument Document { get; }

    #endregion

    #region Конструкторы

    /// <summary>
    /// Both arguments are optional, so a converter built with no context can still convert
    /// constants, operators and functions but throws on document-bound operands.
    /// </summary>
    public StatementToObjectExpressionConverter(Project project = null, ObjectId? objectId = null)
    {
      Project = project;
      ObjectId = objectId;
    }

    /// <summary>
    /// Takes the owning object id from the document itself, so Document and ObjectId always
    /// describe the same object; a null document leaves both null.
    /// </summary>
    public StatementToObjectExpressionConverter(Project project, IDBMappingDocument document)
    {
      Project = project;
      Document = document;
      ObjectId = document?.GetObjectId();
    }

    #endregion

    #region Методы: публичные

    /// <summary>
    /// Returns the expression built for the whole statement; an empty MathExpression yields a null
    /// result, because Visit(MathExpression) pushes null as its only operand.
    /// </summary>
    public ObjectExpression Convert(BaseExpressionElement statement)
    {
      if (statement == null)
      {
        throw new ArgumentNullException(nameof(statement));
      }

      return ProcessStatement(statement);
    }

    /// <summary>
    /// Converts as usual and then requires the result to be a TResult, throwing
    /// InvalidOperationException with the actual type otherwise.
    /// </summary>
    public TResult Convert<TResult>(BaseExpressionElement statement)
      where TResult : ObjectExpression
    {
      if (statement == null)
      {
        throw new ArgumentNullException(nameof(statement));
      }

      ObjectExpression result = Convert(statement);
      var typedResult = result as TResult;
      if (typedResult == null)
      {
        throw new InvalidOperationException($"Argument of type {result.Type} cannot be converted to type {typeof(TResult)}");
      }

      return typedResult;
    }

    #endregion

    #region Методы: вспомогательные: контекст и поиск данных

    /// <summary>
    /// The optional element is only used to add the current expression to the error text.
    /// </summary>
    private Project GetProject(BaseExpressionElement expressionContext = null)
    {
      if (Project == null)
      {
        throw new InvalidOperationException(BuildMessageWithContext($"{nameof(Project)} is not specified in context.", expressionContext));
      }

      return Project;
    }

    /// <summary>
    /// Returns the owning object id, or throws when the converter was built without one.
    /// </summary>
    private ObjectId GetCurrentObjectId(BaseExpressionElement expressionContext = null)
    {
      if (!ObjectId.HasValue)
      {
        throw new InvalidOperationException(BuildMessageWithContext($"Operand cannot be processed because {nameof(ObjectId)} is not specified in context.", expressionContext));
      }

      return ObjectId.Value;
    }

    /// <summary>
    /// Adds a type check on top of the plain lookup, e.g. a metric operand evaluated while the
    /// current object is a Process fails here with both types in the message.
    /// </summary>
    private ObjectId GetCurrentObjectId(ObjectType objectType, BaseExpressionElement expressionContext = null)
    {
      ObjectId result = GetCurrentObjectId(expressionContext);
      if (result.ObjectType != objectType)
      {
        throw new InvalidOperationException(BuildMessageWithContext($"Operand cannot be processed because {nameof(ObjectId)} is {objectType} but actual type is {result.ObjectType}.", expressionContext));
      }

      return result;
    }

    /// <summary>
    /// Instance filter operands use this, so they only convert when the owning object is a Process.
    /// </summary>
    private ObjectId GetCurrentProcessId(BaseExpressionElement expressionContext = null)
    {
      return GetCurrentObjectId(ObjectType.Process, expressionContext);
    }

    /// <summary>
    /// Looks the owning document up by the id and name held in ObjectId.
    /// </summary>
    private T GetCurrentDocument<T>(BaseExpressionElement expressionContext = null)
      where T : class, IIdentifiable
    {
      ObjectId objectId = GetCurrentObjectId(expressionContext);
      return GetDocument<T>(objectId.Id, objectId.Name, expressionContext);
    }

    /// <summary>
    /// The supplied Document wins whenever it is a T, even if its id differs from the requested
    /// one; otherwise the project accessor searches by id and name, and a missing result throws via
    /// VerifyDocument.
    /// </summary>
    private T GetDocument<T>(Guid id, string name = null, BaseExpressionElement expressionContext = null)
      where T : class, IIdentifiable
    {
      var result = Document as T ?? GetProject(expressionContext).CreateAccessor<T>().Find(id, name);
      VerifyDocument(result, id, name, expressionContext);
      return result;
    }

    /// <summary>
    /// Throws InvalidOperationException naming the type, id and name when the document was not
    /// found.
    /// </summary>
    private static void VerifyDocument<T>(T value, Guid id, string name = null, BaseExpressionElement expressionContext = null)
    {
      if (value == null)
      {
        throw new InvalidOperationException(BuildMessageWithContext($"Document {typeof(T)} {id} \"{name}\" not found.", expressionContext));
      }
    }

    /// <summary>
    /// A null reference is a programming error and throws ArgumentNullException; a reference whose
    /// Document is null is reported as not found with its Id and Name.
    /// </summary>
    private static void VerifyDocument<T>(IDocumentReference<T> reference, BaseExpressionElement expressionContext = null)
    {
      if (reference == null)
      {
        throw new ArgumentNullException(nameof(reference));
      }
      VerifyDocument(reference.Document, reference.Id, reference.Name, expressionContext);
    }

    #endregion

    #region Методы: вспомагательные: прочие

    /// <summary>
    /// With no context the message is returned as is, or an empty string for a null message;
    /// otherwise the element text and its runtime type name are appended.
    /// </summary>
    private static string BuildMessageWithContext(string message, BaseExpressionElement expressionContext)
    {
      if (expressionContext == null)
      {
        return message ?? string.Empty;
      }

      return message + $" Current expression is {expressionContext} of type {expressionContext.GetType().Name}.";
    }

    /// <summary>
    /// Validates the argument count for the named function through QueryFunctions before asking it
    /// for the result type, which is derived from the types of the already converted arguments.
    /// </summary>
    private static MetadataType GetFunctionResultType(string name, IReadOnlyCollection<ObjectExpression> arguments, BaseExpressionElement expressionContext = null)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException(nameof(name));
      }
      if (arguments == null)
      {
        throw new ArgumentNullException(nameof(arguments));
      }
      if (QueryFunctions.IsAppropriateArgumentCount(name, arguments.Count) == false)
      {
        throw new InvalidOperationException(BuildMessageWithContext($"Invalid count of arguments specified for function \"{name}\": {arguments.Count}.", expressionContext));
      }

      IEnumerable<MetadataType> argumentTypes = arguments.Select(item => item.Type);
      return QueryFunctions.GetResultType(name, argumentTypes);
    }

    #endregion

    #region Методы: свойства, связанные с главной операцией обработки: конвертация Statement -> Expression

    /// <summary>
    /// Dispatches by runtime type in a fixed order: operand, then operator, then math expression;
    /// any other element type is rejected with ArgumentException.
    /// </summary>
    private void ProcessBaseExpressionElement(BaseExpressionElement element)
    {
      if (element == null)
      {
        throw new ArgumentNullException(nameof(element));
      }

      // The Visit methods are explicit interface implementations, so they can only be called
      // through an IStatementVisitor reference.
      IStatementVisitor this_ = this;

      var operand = element as BaseOperand;
      if (operand != null)
      {
        this_.Visit(operand);
        return;
      }

      var @operator = element as Operator;
      if (@operator != null)
      {
        this_.Visit(@operator);
        return;
      }

      var mathExpression = element as MathExpression;
      if (mathExpression != null)
      {
        this_.Visit(mathExpression);
        return;
      }

      throw new ArgumentException($"Unsupported type of element: {element}, type: {element.GetType()}.");
    }

    /// <summary>
    /// Applies every selector to every item in turn, so for items A and B with selectors p and q
    /// the order is A.p, A.q, B.p, B.q; the returned sequence is lazy.
    /// </summary>
    private IEnumerable<ObjectExpression> ProcessStatements<TItem, TStatement>(IEnumerable<TItem> items, params Func<TItem, TStatement>[] properties)
      where TStatement : BaseStatement
    {
      if (items == null)
      {
        throw new ArgumentNullException(nameof(items));
      }

      IEnumerable<TStatement> statements = items.SelectMany(item => properties, (item, selector) => selector(item));
      return ProcessStatements(statements);
    }

    /// <summary>
    /// Lazy: each statement is converted only when the sequence is enumerated, which is why callers
    /// that need the values now call ToList.
    /// </summary>
    private IEnumerable<ObjectExpression> ProcessStatements<TStatement>(IEnumerable<TStatement> statements)
      where TStatement : BaseExpressionElement
    {
      if (statements == null)
      {
        throw new ArgumentNullException(nameof(statements));
      }

      return statements.Select(ProcessStatement);
    }

    /// <summary>
    /// Wraps the statement in a new VisitorState so its operands and operators cannot mix with the
    /// enclosing expression, then reduces what is left and returns the single result.
    /// </summary>
    private ObjectExpression ProcessStatement<TStatement>(TStatement statement)
      where TStatement : BaseExpressionElement
    {
      if (statement == null)
      {
        throw new ArgumentNullException(nameof(statement));
      }

      // For a MathExpression this state only receives the finished result, because
      // Visit(MathExpression) opens a second state for the same statement to hold its elements.
      State.BeginSubTree(statement);

      ProcessBaseExpressionElement(statement);
      // Reduces any operators still on this state's stack before EndSubTree checks that exactly
      // one operand is left.
      RollUpOperands();

      return State.EndSubTree();
    }

    /// <summary>
    /// Reduces one operator: pops one or two operands, builds the expression and pushes it back as
    /// a single operand.
    /// </summary>
    private void ProcessOperator(StatementOperator statementOperator)
    {
      if (statementOperator == null)
      {
        throw new ArgumentNullException(nameof(statementOperator));
      }

      Operator @operator = statementOperator.Operator;
      // Brackets are consumed by ProcessRightBracket, so one reaching here is a left bracket that
      // was never closed.
      if (@operator.OperatorType == EOperatorType.LeftBracket || @operator.OperatorType == EOperatorType.RightBracket)
      {
        throw SyntaxError($"Unpaired bracket {@operator}.");
      }

      OperatorCapacity capacity = GetCapacity(statementOperator);
      // OperatorCapacity values equal the number of operands each kind needs, so the cast gives
      // the minimum stack depth, 1 or 2.
      if (State.Current.OperandsCount < (int)capacity)
      {
        throw SyntaxError($"Arguments count ({State.Current.OperandsCount}) does not match operator {@operator}.", @operator);
      }

      // Operands come off in reverse order: for a binary operator the first pop is the right-hand
      // side, as in "a - b" where b is popped before a.
      ObjectExpression argument = State.PopOperand();
      switch (capacity)
      {
        case OperatorCapacity.Unary:
          AddUnaryOperator(@operator, argument);
          break;
        case OperatorCapacity.Binary:
          ObjectExpression secondArgument = argument;
          argument = State.PopOperand();
          AddBinaryOperator(@operator, argument, secondArgument);
          break;
        default:
          throw new ArgumentOutOfRangeException($"Unsupported type of operator capacity {capacity}. Operator: {@operator}");
      }
    }

    /// <summary>
    /// Maps a unary operator kind to its factory; plus, minus, not, is null and is not null are
    /// accepted, anything else is a syntax error.
    /// </summary>
    private void AddUnaryOperator(Operator @operator, ObjectExpression argument)
    {
      if (@operator == null)
      {
        throw new ArgumentNullException(nameof(@operator));
      }
      if (argument == null)
      {
        throw new ArgumentNullException(nameof(argument));
      }

      switch (@operator.OperatorType)
      {
        case EOperatorType.Addition:
          State.PushOperand(ObjectExpression.Plus(argument));
          break;
        case EOperatorType.Subtraction:
          State.PushOperand(ObjectExpression.Minus(argument));
          break;
        case EOperatorType.Not:
          State.PushOperand(ObjectExpression.Not(argument));
          break;
        case EOperatorType.IsNull:
          State.PushOperand(ObjectExpression.IsNull(argument));
          break;
        case EOperatorType.IsNotNull:
          State.PushOperand(ObjectExpression.IsNotNull(argument));
          break;
        default:
          throw SyntaxError($"Unsupported unary operator {@operator}.", @operator);
      }
    }

    /// <summary>
    /// Maps a binary operator kind to its factory with first as the left operand and second as the
    /// right; unsupported kinds raise a syntax error with the position.
    /// </summary>
    private void AddBinaryOperator(Operator @operator, ObjectExpression first, ObjectExpression second)
    {
      if (@operator == null)
      {
        throw new ArgumentNullException(nameof(@operator));
      }
      if (first == null)
      {
        throw new ArgumentNullException(nameof(first));
      }
      if (second == null)
      {
        throw new ArgumentNullException(nameof(second));
      }

      switch (@operator.OperatorType)
      {
        case EOperatorType.Addition:
          State.PushOperand(ObjectExpression.Add(first, second));
          break;
        case EOperatorType.Subtraction:
          State.PushOperand(ObjectExpression.Subtract(first, second));
          break;
        case EOperatorType.Multiplication:
          State.PushOperand(ObjectExpression.Multiply(first, second));
          break;
        case EOperatorType.Division:
          State.PushOperand(ObjectExpression.Divide(first, second));
          break;
        case EOperatorType.And:
          State.PushOperand(ObjectExpression.And(first, second));
          break;
        case EOperatorType.Or:
          State.PushOperand(ObjectExpression.Or(first, second));
          break;
        case EOperatorType.Equal:
          State.PushOperand(ObjectExpression.Equal(first, second));
          break;
        case EOperatorType.NotEqual:
          State.PushOperand(ObjectExpression.NotEqual(first, second));
          break;
        case EOperatorType.GreaterThan:
          State.PushOperand(ObjectExpression.GreaterThan(first, second));
          break;
        case EOperatorType.LessThan:
          State.PushOperand(ObjectExpression.LessThan(first, second));
          break;
        case EOperatorType.GreaterOrEqual:
          State.PushOperand(ObjectExpression.GreaterThanOrEqual(first, second));
          break;
        case EOperatorType.LessOrEqual:
          State.PushOperand(ObjectExpression.LessThanOrEqual(first, second));
          break;
        case EOperatorType.BitwiseOr:
          State.PushOperand(ObjectExpression.BitwiseOr(first, second));
          break;
        case EOperatorType.BitwiseAnd:
          State.PushOperand(ObjectExpression.BitwiseAnd(first, second));
          break;
        case EOperatorType.Modulo:
          State.PushOperand(ObjectExpression.Modulo(first, second));
          break;
        default:
          throw SyntaxError($"Unsupported binary operator {@operator}.", @operator);
      }
    }

    /// <summary>
    /// Reduces operators until the matching left bracket is found; that bracket is dropped, and
    /// running out of operators first means there was no left bracket.
    /// </summary>
    private void ProcessRightBracket()
    {
      while (State.Current.HasOperators)
      {
        var poppedOperator = State.PopOperator();
        if (poppedOperator.Operator.OperatorType == EOperatorType.LeftBracket)
        {
          return;
        }

        ProcessOperator(poppedOperator);
      }

      throw SyntaxError("Left bracket is not found.");
    }

    /// <summary>
    /// Plus and minus are ambiguous: a capacity fixed when the operator was pushed wins, otherwise
    /// one operand or fewer on the stack makes it unary. For "-a + b", the minus is reduced when
    /// "+" arrives with only a on the stack, so it becomes unary.
    /// </summary>
    private OperatorCapacity GetCapacity(StatementOperator statementOperator)
    {
      if (statementOperator == null)
      {
        throw new ArgumentNullException(nameof(statementOperator));
      }

      // The local variable only feeds the exception's parameter name and value.
      EOperatorType operatorType = statementOperator.Operator.OperatorType;
      switch (statementOperator.Operator.OperatorType)
      {
        case EOperatorType.Addition:
        case EOperatorType.Subtraction:
          return statementOperator.SupposedCapacity ?? (State.Current.OperandsCount <= 1 ? OperatorCapacity.Unary : OperatorCapacity.Binary);
        case EOperatorType.Multiplication:
        case EOperatorType.Division:
        case EOperatorType.And:
        case EOperatorType.Or:
        case EOperatorType.Equal:
        case EOperatorType.NotEqual:
        case EOperatorType.GreaterThan:
        case EOperatorType.LessThan:
        case EOperatorType.GreaterOrEqual:
        case EOperatorType.LessOrEqual:
        case EOperatorType.BitwiseOr:
        case EOperatorType.BitwiseAnd:
        case EOperatorType.Modulo:
          return OperatorCapacity.Binary;
        case EOperatorType.Not:
        case EOperatorType.IsNull:
        case EOperatorType.IsNotNull:
          return OperatorCapacity.Unary;
        default:
          throw new ArgumentOutOfRangeException(nameof(operatorType), operatorType, "Unsupported type of the operator for calculating operator capacity.");
      }
    }

    /// <summary>
    /// Reduces every remaining operator of the current state, from the top of the stack down.
    /// </summary>
    private void RollUpOperands()
    {
      while (State.Current.HasOperators)
      {
        ProcessOperator(State.PopOperator());
      }
    }

    /// <summary>
    /// Builds, but does not throw, an ArgumentException that includes the nested position text, and
    /// the element when one is given.
    /// </summary>
    private Exception SyntaxError(string message, BaseExpressionElement element = null)
    {
      string positionInfo = State.PositionInfo();
      return new ArgumentException(element != null ? $"{message}\nElement: {element}\nPosition:\n{positionInfo}" : $"{message}\nPosition:\n{positionInfo}");
    }

    #endregion

    #region Методы: обработка элементов Statement

    /// <summary>
    /// Lets the statement pick the matching Visit overload through Accept.
    /// </summary>
    void IStatementVisitor.Visit(BaseStatement statement)
    {
      if (statement == null)
      {
        throw new ArgumentNullException(nameof(statement));
      }

      statement.Accept(this);
    }

    /// <summary>
    /// The elements are read left to right into a second state for this same expression; after
    /// reduction its result is pushed as one operand into the state below.
    /// </summary>
    void IStatementVisitor.Visit(MathExpression mathExpression)
    {
      if (mathExpression == null)
      {
        throw new ArgumentNullException(nameof(mathExpression));
      }

      // An expression with no elements contributes a null operand instead of a subtree.
      if (mathExpression.ExpressionElements.Any())
      {
        State.BeginSubTree(mathExpression);

        mathExpression.ExpressionElements.ForEach(ProcessBaseExpressionElement);
        RollUpOperands();

        State.EndSubTreeAndGoUp();
      } else
      {
        State.PushOperand(null);
      }
    }

    /// <summary>
    /// Double dispatch: the operand's Accept calls the Visit overload for its concrete type.
    /// </summary>
    void IStatementVisitor.Visit(BaseOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      operand.Accept(this);
    }

    void IStatementVisitor.Visit(Operator @operator)
    {
      if (@operator == null)
      {
        throw new ArgumentNullException(nameof(@operator));
      }

      // An operator that directly follows another operator other than a right bracket is taken as
      // unary, as in "a * -b"; it is pushed without reducing anything on the stack.
      OperatorCapacity? unaryMinus = State.Current.Previous is Operator previous && previous.OperatorType != EOperatorType.RightBracket ? OperatorCapacity.Unary : (OperatorCapacity?)null;

      // A right bracket is never pushed, so its position is advanced here by hand to keep Previous
      // and InProcess in step.
      if (@operator.OperatorType == EOperatorType.RightBracket)
      {
        ProcessRightBracket();
        State.Current.ChangePosition(@operator);
      } else if (@operator.OperatorType == EOperatorType.LeftBracket)
      {
        State.PushOperator(new StatementOperator(@operator));
      } else if (unaryMinus == OperatorCapacity.Unary)
      {
        State.PushOperator(new StatementOperator(@operator, unaryMinus));
      } else
      {
        // Reduces stacked operators of equal or higher priority before pushing, which makes
        // operators of the same priority left-associative, e.g. "a - b + c" becomes (a - b) + c.
        while (State.Current.HasOperators && OperatorPriority.Compare(@operator.OperatorType, State.Current.PeekOperator().Operator.OperatorType) <= 0)
        {
          ProcessOperator(State.PopOperator());
        }

        State.PushOperator(new StatementOperator(@operator, unaryMinus));
      }
    }

    void IStatementVisitor.Visit(DirectExpressionOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // Entries with a database type become per-database SQL variants; the entry with no type is
      // the universal SQL, and First throws if there is none.
      IEnumerable<KeyValuePair<EDatabaseType, object>> expressions = (from item in operand.Values where item.First.HasValue select Pair.Create(item.First.Value, (object)item.Second));
      Pair<EDatabaseType?, string> universalSqlExpression = operand.Values.First(item => item.First == null);

      var expression = ObjectExpression.Direct(expressions, universalSqlExpression.Second);
      State.PushOperand(expression, operand);
    }

    /// <summary>
    /// The type is marked nullable only when the value itself is null, and the value is converted
    /// to that type's kind before wrapping.
    /// </summary>
    void IStatementVisitor.Visit(Constant constant)
    {
      if (constant == null)
      {
        throw new ArgumentNullException(nameof(constant));
      }

      object value = constant.GetValue();
      bool isNull = value == null;
      MetadataType type = MetadataType.Get(constant.ValueType, isNull);
      ConstantExpression expression = ObjectExpression.Constant(ValueConverter.ConvertValue(value, type.Kind, null), type);

      State.PushOperand(expression, constant);
    }

    /// <summary>
    /// The referenced stored constant must resolve; its type is always non-nullable.
    /// </summary>
    void IStatementVisitor.Visit(StoredConstant constant)
    {
      if (constant == null)
      {
        throw new ArgumentNullException(nameof(constant));
      }

      VerifyDocument(constant.Constant);
      MetadataType type = MetadataType.NotNullable(constant.Constant.Document.Type);
      StoredConstantExpression expression = ObjectExpression.StoredConstant(constant.Constant.Id, constant.Constant.Name, type);
      State.PushOperand(expression, constant);
    }

    /// <summary>
    /// Resolves a column through the DB mapping of the owning document and emits a column
    /// expression tagged with the project's source id and the field's metadata type.
    /// </summary>
    void IStatementVisitor.Visit(FieldOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      IIdentifiable document = GetCurrentDocument<IIdentifiable>(operand);

      DBMapping dbMapping;
      // Case order matters: a MetricPool is matched first and uses its template's mapping, any
      // other IDBMappingDocument uses its own.
      switch (document)
      {
        case MetricPool metricPool:
          dbMapping = metricPool.Template.DBMapping;
          break;

        case IDBMappingDocument mappingDocument:
          dbMapping = mappingDocument.DBMapping;
          break;

        default:
          throw new ArgumentException($"Document {document} does not contains DbMapping and can't be used for getting FieldOperand {operand}", nameof(document));
      }
      
      // FindField returns a tuple whose first item is the field; a missing alias or field id ends
      // in ArgumentException naming both.
      IDBField field = dbMapping.FindField(operand.TableAlias, operand.FieldId)?.Item1;
      if (field == null)
      {
        throw new ArgumentException($"Field {operand.FieldId} wasn't found in the source {operand.TableAlias} of the document {document.Name}.");
      }

      DatabaseColumnExpression expression = ObjectExpression.DatabaseColumn(GetProject(operand).SourceId, operand.TableAlias, operand.FieldId, field.MetaType());
      State.PushOperand(expression, operand);
    }

    /// <summary>
    /// Each argument statement is converted as its own subtree before the function's result type is
    /// derived from the argument types.
    /// </summary>
    void IStatementVisitor.Visit(SQLFunctionOperand sqlFunction)
    {
      if (sqlFunction == null)
      {
        throw new ArgumentNullException(nameof(sqlFunction));
      }

      List<BaseStatement> argumentStatements = sqlFunction.ArgumentsStatements;
      List<ObjectExpression> arguments = ProcessStatements(argumentStatements).ToList();
      MetadataType functionType = GetFunctionResultType(sqlFunction.Name, arguments);

      DatabaseFunctionExpression statement = ObjectExpression.DatabaseFunction(sqlFunction.Name, arguments, functionType);
      State.PushOperand(statement, sqlFunction);
    }

    /// <summary>
    /// Uses the linked function's object id when a function document is attached, otherwise builds
    /// one from the operand's Id and Name; the model id is null when there is no function or it has
    /// no model.
    /// </summary>
    public void Visit(RFunctionOperand rFunction)
    {
      if (rFunction == null)
      {
        throw new ArgumentNullException(nameof(rFunction));
      }

      ObjectId functionId = rFunction.Function != null ? rFunction.Function.ObjectId() : DataProcessing.ObjectId.RFunction(rFunction.Id, rFunction.Name);
      ObjectId? modelId = rFunction.Function?.Document.Model?.ObjectId();
      List<ObjectExpression> dataArguments = ProcessStatements(rFunction.DataArguments).ToList();
      List<ObjectExpression> valueArguments = ProcessStatements(rFunction.ValueArguments).ToList();
      var statement = ObjectExpression.RFunction(functionId, modelId, dataArguments, valueArguments);
      State.PushOperand(statement, rFunction);
    }

    void IStatementVisitor.Visit(CustomQueryParameterOperand parameterOperand)
    {
      if (parameterOperand == null)
      {
        throw new ArgumentNullException(nameof(parameterOperand));
      }
      if (parameterOperand.Parameter == null)
      {
        throw new ArgumentException($"{nameof(parameterOperand)}.{nameof(parameterOperand.Parameter)} == null", nameof(parameterOperand));
      }

      CustomQueryParameter customQueryParameter = parameterOperand.Parameter;
      ObjectExpression statement;
      // FromDate and ToDate map to external parameters of nullable DateTime; a stored parameter
      // must resolve and always gets a nullable type of its value type.
      switch (customQueryParameter.QueryParameterType)
      {
        case ECustomQueryParameter.FromDate:
          statement = ObjectExpression.ExternalParameter("FromDate", MetadataType.NullableDateTime);
          break;

        case ECustomQueryParameter.ToDate:
          statement = ObjectExpression.ExternalParameter("ToDate", MetadataType.NullableDateTime);
          break;

        case ECustomQueryParameter.Parameter:
          VerifyDocument(customQueryParameter.Parameter, parameterOperand);
          MetadataType metadataType = MetadataType.Get(customQueryParameter.Parameter.Document.ValueType, nullable: true);
          statement = ObjectExpression.StoredParameter(customQueryParameter.Parameter.Id, customQueryParameter.Parameter.Name, metadataType);
          break;

        default:
          throw new ArgumentOutOfRangeException(nameof(customQueryParameter.QueryParameterType), customQueryParameter.QueryParameterType, $"Unsupported type of {nameof(CustomQueryParameter)}");
      }

      State.PushOperand(statement, parameterOperand);
    }

    /// <summary>
    /// Only valid inside a metric: it links the referenced metric's id and value type to the
    /// current metric id, together with the operand's own Id.
    /// </summary>
    void IStatementVisitor.Visit(AnotherKPIOperand metricOperand)
    {
      if (metricOperand == null)
      {
        throw new ArgumentNullException(nameof(metricOperand));
      }

      VerifyDocument(metricOperand.Metric);
      MetricObjectMetadata metric = MetadataService.GetMetric(metricOperand.Metric.Document);
      ObjectId metricId = GetCurrentObjectId(ObjectType.Metric, metricOperand);
      var statement = ObjectExpression.MetricInDerivedMetric(metric.ObjectId, metricOperand.Id, metricId, metric.Value.Type);
      State.PushOperand(statement, metricOperand);
    }

    void IStatementVisitor.Visit(KnownVariable knownVariable)
    {
      if (knownVariable == null)
      {
        throw new ArgumentNullException(nameof(knownVariable));
      }

      KnownVariableExpression statement = ObjectExpression.KnownVariable(knownVariable.Name);
      State.PushOperand(statement, knownVariable);
    }

    /// <summary>
    /// The determinant is converted as a separate subtree, so its operators never mix with the
    /// expression that uses the variable.
    /// </summary>
    void IStatementVisitor.Visit(NewVariableOperand newVariableOperand)
    {
      if (newVariableOperand == null)
      {
        throw new ArgumentNullException(nameof(newVariableOperand));
      }

      ObjectExpression determinant = ProcessStatement(newVariableOperand.DeterminantStatement);
      NewVariableExpression statement = ObjectExpression.NewVariable(newVariableOperand.Name, determinant);
      State.PushOperand(statement, newVariableOperand);
    }

    /// <summary>
    /// The type stays null when the property id is not among the process dimensions; ApplyTT is
    /// taken from the operand.
    /// </summary>
    void IStatementVisitor.Visit(ProcessPropertyOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      ProcessObjectMetadata processMetadata = MetadataService.GetProcess(GetCurrentDocument<Insight.DataDefs.Process.Process>(operand));
      MetadataType type = processMetadata.Dimensions.GetItemOrDefault(operand.PropertyId)?.Type;
      var statement = ObjectExpression.ProcessProperty(processMetadata.ObjectId, operand.PropertyId, operand.ApplyTT, type);

      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(PropertyOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // A plain property reference reads the property's own value, without its translation.
      ProcessObjectMetadata processMetadata = MetadataService.GetProcess(GetCurrentDocument<Insight.DataDefs.Process.Process>(operand));
      MetadataType type = processMetadata.Dimensions.GetItemOrDefault(operand.PropertyId)?.Type;
      var statement = ObjectExpression.ProcessProperty(processMetadata.ObjectId, operand.PropertyId, false, type);

      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(ExpressionFunctionOperand functionOperand)
    {
      if (functionOperand == null)
      {
        throw new ArgumentNullException(nameof(functionOperand));
      }

      // Expression functions are called by name like database functions, with the result type
      // worked out from the converted arguments.
      List<ObjectExpression> arguments = ProcessStatements(functionOperand.ArgumentsStatements).ToList();
      MetadataType functionType = GetFunctionResultType(functionOperand.Name, arguments);

      DatabaseFunctionExpression statement = ObjectExpression.DatabaseFunction(functionOperand.Name, arguments, functionType);
      State.PushOperand(statement, functionOperand);
    }

    /// <summary>
    /// Same argument handling as SQL functions, but the result is wrapped as a special aggregation
    /// expression.
    /// </summary>
    void IStatementVisitor.Visit(SpecialAggregationFunctionOperand functionOperand)
    {
      if (functionOperand == null)
      {
        throw new ArgumentNullException(nameof(functionOperand));
      }

      List<BaseStatement> argumentStatements = functionOperand.ArgumentsStatements;
      List<ObjectExpression> arguments = ProcessStatements(argumentStatements).ToList();
      MetadataType functionType = GetFunctionResultType(functionOperand.Name, arguments);

      var statement = ObjectExpression.SpecialAggregationFunction(functionOperand.Name, arguments, functionType);
      State.PushOperand(statement, functionOperand);
    }

    /// <summary>
    /// The calendar reference must resolve; only its object id goes into the expression.
    /// </summary>
    void IStatementVisitor.Visit(CalendarOperand calendarOperand)
    {
      if (calendarOperand == null)
      {
        throw new ArgumentNullException(nameof(calendarOperand));
      }

      VerifyDocument(calendarOperand.Calendar);

      CustomCalendarExpression expression = ObjectExpression.CustomCalendar(calendarOperand.Calendar.ObjectId());
      State.PushOperand(expression, calendarOperand);
    }

    /// <summary>
    /// Nested conditionals are flattened first; each case's WHEN and THEN are converted lazily and
    /// paired by Zip, which ToReadOnlyList forces. Without UseDefault the default branch is null.
    /// </summary>
    void IStatementVisitor.Visit(ConditionalOperand conditionalOperand)
    {
      if (conditionalOperand == null)
      {
        throw new ArgumentNullException(nameof(conditionalOperand));
      }

      ConditionalOperand flattenOperand = StatementVisitorBase.Flatten(conditionalOperand);
      IEnumerable<ObjectExpression> conditions = ProcessStatements(flattenOperand.Cases, item => item.WhenStatement);
      IEnumerable<ObjectExpression> values = ProcessStatements(flattenOperand.Cases, item => item.ThenStatement);
      var cases = conditions.Zip(values, (left, right) => ObjectExpression.CaseSection(left, right)).ToReadOnlyList();
      ObjectExpression statement = flattenOperand.UseDefault ? ProcessStatement(flattenOperand.DefaultStatement) : null;
      CaseExpression result = ObjectExpression.Case(cases, statement);
      State.PushOperand(result, conditionalOperand);
    }

    void IStatementVisitor.Visit(DateDiffBusinessFunctionOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // A null argument list gives a null count, which also fails the check.
      int? argumentsCount = ((FunctionOperand)operand).ArgumentsStatements?.Count;
      if (argumentsCount != 3)
      {
        throw new ArgumentException($"Invalid count of arguments: {argumentsCount}. Only 3 arguments supported.", nameof(operand));
      }

      // Only Days, Hours and Minutes map to a frequency; other types throw before any argument is
      // converted.
      Frequency frequency = GetFrequency(operand.Type, operand);

      List<BaseStatement> statements = ((FunctionOperand)operand).ArgumentsStatements;
      var processed = ProcessStatements(statements).ToList();
      ObjectExpression beginDate = processed[0];
      ObjectExpression endDate = processed[1];
      ObjectExpression calendarId = processed[2];

      DateDiffBusinessFunctionExpression statement = ObjectExpression.DateDiffBusinessFunction(frequency, beginDate, endDate, calendarId);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(DateAddBusinessFunctionOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // Days needs four arguments and every other type three, e.g. Hours with four arguments
      // throws here.
      int expectedItems = operand.Type == DateDiffBusinessFunctionType.Days ? 4 : 3;
      int? argumentsCount = ((FunctionOperand)operand).ArgumentsStatements?.Count;
      if (argumentsCount != expectedItems)
      {
        throw new ArgumentException($"Invalid count of arguments: {argumentsCount}. Only {expectedItems} arguments supported for {operand.Type}.", nameof(operand));
      }

      Frequency frequency = GetFrequency(operand.Type, operand);

      List<BaseStatement> statements = ((FunctionOperand)operand).ArgumentsStatements;
      var processed = ProcessStatements(statements).ToList();
      ObjectExpression date = processed[0];
      ObjectExpression duration = processed[1];
      ObjectExpression calendarId = processed[2];

      DateAddBusinessFunctionExpression statement = ObjectExpression.DateAddBusinessFunction(frequency, date, duration, calendarId);
      State.PushOperand(statement, operand);
    }

    /// <summary>
    /// Shared by the date-diff and date-add operands; the operand only adds context to the error
    /// message.
    /// </summary>
    private Frequency GetFrequency(DateDiffBusinessFunctionType type, FunctionOperand operand)
    {
      switch (type)
      {
        case DateDiffBusinessFunctionType.Days:
          return Frequency.Days;

        case DateDiffBusinessFunctionType.Hours:
          return Frequency.Hours;

        case DateDiffBusinessFunctionType.Minutes:
          return Frequency.Minutes;

        default:
          throw new InvalidOperationException(BuildMessageWithContext($"Unsupported {nameof(DateDiffBusinessFunctionType)}: {type}.", operand));
      }
    }

    void IStatementVisitor.Visit(IsBusinessDateFunctionOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      int? argumentsCount = ((FunctionOperand)operand).ArgumentsStatements?.Count;
      if (argumentsCount != 2)
      {
        throw new ArgumentException($"Invalid count of arguments: {argumentsCount}. Only 2 arguments supported.", nameof(operand));
      }

      // Arguments are date then calendar id, in that order.
      List<BaseStatement> statements = ((FunctionOperand)operand).ArgumentsStatements;
      var processed = ProcessStatements(statements).ToList();
      ObjectExpression date = processed[0];
      ObjectExpression calendarId = processed[1];
      
      // Only the Time type sets the optional flag; every other type is
      // treated as not optional.
      bool isOptional = operand.Type == IsBusinessDateFunctionType.Time;
      IsBusinessDateFunctionExpression statement = ObjectExpression.IsBusinessDateFunction(date, calendarId, isOptional);
      State.PushOperand(statement, operand);
    }

    /// <summary>
    /// Null operands become an explicit null expression rather than a missing operand.
    /// </summary>
    void IStatementVisitor.Visit(NullOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      NullExpression statement = ObjectExpression.Null();
      State.PushOperand(statement, operand);
    }

    /// <summary>
    /// The tested expression is converted now; the value list is a lazy sequence converted when it
    /// is enumerated.
    /// </summary>
    void IStatementVisitor.Visit(WhereInOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      ObjectExpression expression = ProcessStatement(operand.Expression);
      IEnumerable<ObjectExpression> items = ProcessStatements(operand.Values);
      InExpression statement = ObjectExpression.In(expression, operand.IsNegative, items);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterIsReopenedOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // Requires a Process as the owning object and tests the process IsReopened attribute for
      // true.
      ObjectId id = GetCurrentProcessId(operand);
      ObjectExpression statement = ObjectExpression.IsTrue(ObjectExpression.ProcessAttribute(id, ProcessMetadata.IsReopened.Key));
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterMissingStepsOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      ObjectId processId = GetCurrentProcessId(operand);
      IEnumerable<ObjectExpression> stepNumbers = ProcessStatements(operand.StepNumbers);
      ProcessFilterMissingStepsExpression statement = ObjectExpression.ProcessFilterMissingSteps(processId, stepNumbers);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterStepExistsOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // Step number and count are each converted as separate subtrees.
      ObjectId processId = GetCurrentProcessId(operand);
      ObjectExpression stepNumber = ProcessStatement(operand.StepNumber);
      ObjectExpression count = ProcessStatement(operand.Count);
      ProcessFilterStepRepetitionExpression statement = ObjectExpression.ProcessFilterStepExists(processId, stepNumber, count);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterTransitionBetweenStepsOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      ObjectId processId = GetCurrentProcessId(operand);
      ObjectExpression from = ProcessStatement(operand.From);
      ObjectExpression to = ProcessStatement(operand.To);
      ObjectExpression intervalType = ProcessStatement(operand.Duration.IntervalType);
      ObjectExpression intervalCount = ProcessStatement(operand.Duration.IntervalCount);
      // Only the AtMost comparison marks the interval as inside; every other comparison passes
      // false.
      bool isInside = operand.Comparison == FilterTransitionBetweenComparison.AtMost;
      ProcessFilterTransitionBetweenStepsExpression statement = ObjectExpression.ProcessFilterTransitionBetweenSteps(processId, from, to, intervalType, intervalCount, isInside);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterPatternOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      ObjectId processId = GetCurrentProcessId(operand);
      IEnumerable<ObjectExpression> pattern = ProcessStatements(operand.Pattern);
      ProcessFilterPatternExpression statement = ObjectExpression.ProcessFilterPattern(processId, pattern);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterDefinitionOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      // Both the filter definition and the process it belongs to must resolve before the ids are
      // read.
      VerifyDocument(operand.ProcessFilterDefinition, operand);
      VerifyDocument(operand.ProcessFilterDefinition.Document.Process, operand);

      ProcessFilterDefinition processFilterDefinition = operand.ProcessFilterDefinition.Document;
      var processId = processFilterDefinition?.Process.ObjectId() ?? Project.ProcessFilterDefinitions[operand.ProcessFilterDefinition].Process.ObjectId();
      ObjectId definitionId = operand.ProcessFilterDefinition.ObjectId();
      InstanceFilterExpression statement = ObjectExpression.InstanceFilter(processId, definitionId);
      State.PushOperand(statement, operand);
    }

    void IStatementVisitor.Visit(InstanceFilterSwimlaneGroupsOperand operand)
    {
      if (operand == null)
      {
        throw new ArgumentNullException(nameof(operand));
      }

      ObjectId processId = GetCurrentProcessId(operand);
      // Lazy: the null check and document check run when the sequence is enumerated. The
      // predefined "other" group is matched by id and skips the document check.
      IEnumerable<ObjectId> groupIds = operand.SwimlaneGroups.Select(
        item =>
        {
          if (item == null)
          {
            throw new ArgumentException(BuildMessageWithContext("Operand contains a \"null\" in list of swimlane groups.", operand), nameof(operand));
          }

          if (item.Id == ProcessMetadata.OtherSwimlaneGroupObjectId.Id)
          {
            return ProcessMetadata.OtherSwimlaneGroupObjectId;
          }

          VerifyDocument(item);
          return item.ObjectId();
        });
      SwimlaneGroupsExpression statement = ObjectExpression.SwimlaneGroups(processId, groupIds);
      State.PushOperand(statement, operand);
    }

    #endregion

    #region Вспомогательные типы

    /// <summary>
    /// Numeric values are the operand counts each capacity consumes, relied on by the cast in
    /// ProcessOperator.
    /// </summary>
    private enum OperatorCapacity
    {
      Unary = 1,
      Binary = 2
    }

    /// <summary>
    /// Per-subtree reduction state: its own operand and operator stacks plus, for math expressions,
    /// a cursor over the element list used for unary detection and error positions.
    /// </summary>
    [DebuggerDisplay("{Statement}, LastProcessed: {InProcess}")]
    private sealed class VisitorState
    {
      #region Свойства

      public BaseExpressionElement Statement { get; }

      private Stack<ObjectExpression> OperandsStack { get; } = new Stack<ObjectExpression>();

      public int OperandsCount => OperandsStack.Count;

      private Stack<StatementOperator> OperatorsStack { get; } = new Stack<StatementOperator>();

      public bool HasOperators => OperatorsStack.Count > 0;

      /// <summary>
      /// Index of the last consumed element of MathExpression; -1 means nothing has been consumed
      /// yet.
      /// </summary>
      private int Position { get; set; } = -1;

      /// <summary>
      /// Null when the subtree is not a math expression, in which case position tracking is
      /// skipped.
      /// </summary>
      private MathExpression MathExpression { get; }

      #endregion

      #region Конструкторы

      public VisitorState(BaseExpressionElement statement)
      {
        if (statement == null)
        {
          throw new ArgumentNullException(nameof(statement));
        }

        Statement = statement;
        MathExpression = statement as MathExpression;
      }

      #endregion

      #region Методы

      /// <summary>
      /// The element is optional; results of nested subtrees are pushed without one and do not move
      /// the cursor.
      /// </summary>
      public void PushOperand(ObjectExpression expression, BaseExpressionElement baseOperand = null)
      {
        OperandsStack.Push(expression);
        ChangePosition(baseOperand);
      }

      public ObjectExpression PopOperand()
      {
        return OperandsStack.Pop();
      }

      public void PushOperator(StatementOperator @operator)
      {
        OperatorsStack.Push(@operator);
        ChangePosition(@operator.Operator);
      }

      /// <summary>
      /// Advances only when the element is the very next one in the list, compared by reference, so
      /// pushes of derived expressions never move the cursor.
      /// </summary>
      public void ChangePosition(BaseExpressionElement element)
      {
        if (element != null && MathExpression != null)
        {
          int newPosition = Position + 1;
          if (ReferenceEquals(MathExpression.ExpressionElements[newPosition], element))
          {
            Position = newPosition;
          }
        }
      }

      public StatementOperator PopOperator()
      {
        return OperatorsStack.Pop();
      }

      public StatementOperator PeekOperator()
      {
        return OperatorsStack.Peek();
      }

      #endregion

      /// <summary>
      /// Snapshots in stack order, top first; used only to list leftovers in error messages.
      /// </summary>
      public IEnumerable<ObjectExpression> Operands => OperandsStack.ToList();

      public IEnumerable<StatementOperator> Operators => OperatorsStack.ToList();

      /// <summary>
      /// The element after the cursor, or the cursor itself when it is on the last element; falls
      /// back to the whole statement when there is no math expression.
      /// </summary>
      public BaseExpressionElement InProcess => MathExpression?.ExpressionElements[Position < MathExpression.ExpressionElements.Count - 1 ? Position + 1 : Position] ?? Statement;

      /// <summary>
      /// Element at the cursor, or the one before it when the cursor is on the last element; null
      /// when there is no list, fewer than two elements, the cursor is at 0, or nothing is consumed
      /// yet.
      /// </summary>
      public BaseExpressionElement Previous
      {
        get
        {
          if (MathExpression == null || MathExpression.ExpressionElements.Count < 2 || Position == 0)
          {
            return null;
          }

          int position = Position < MathExpression.ExpressionElements.Count - 1 ? Position : Position - 1;
          if (position < 0)
          {
            return null;
          }

          return MathExpression.ExpressionElements[position];
        }
      }
    }

    /// <summary>
    /// Stack of VisitorState entries; Current is null when empty, and every other member except
    /// PositionInfo goes through Current.
    /// </summary>
    [DebuggerDisplay("Current: {Current}")]
    private sealed class StateStack
    {
      #region Свойства

      private Stack<VisitorState> States { get; } = new Stack<VisitorState>();

      public VisitorState Current => States.Count > 0 ? States.Peek() : null;

      #endregion

      #region Методы

      public void BeginSubTree(BaseExpressionElement statement)
      {
        States.Push(new VisitorState(statement));
      }

      /// <summary>
      /// Closes the current subtree and hands its result to the enclosing state without an element,
      /// so the enclosing cursor does not move.
      /// </summary>
      public void EndSubTreeAndGoUp()
      {
        ObjectExpression expression = EndSubTree();
        Current.PushOperand(expression);
      }

      /// <summary>
      /// A finished subtree must hold exactly one operand and no operators; zero operands make
      /// Stack.Pop throw InvalidOperationException. The state is popped first, so the error
      /// position shows only the enclosing levels.
      /// </summary>
      public ObjectExpression EndSubTree()
      {
        VisitorState current = States.Pop();
        if (current.OperandsCount > 1)
        {
          string unprocessedOperands = string.Join(", ", current.Operands);
          throw SyntaxError($"Statement has unprocessed operands: {unprocessedOperands}");
        }

        if (current.HasOperators)
        {
          string unprocessedOperators = string.Join(", ", current.Operators);
          throw SyntaxError($"Statement has unprocessed operators: {unprocessedOperators}");
        }

        return current.PopOperand();
      }

      public void PushOperand(ObjectExpression expression, BaseExpressionElement baseOperand = null)
      {
        Current.PushOperand(expression, baseOperand);
      }

      public ObjectExpression PopOperand()
      {
        return Current.PopOperand();
      }

      public void PushOperator(StatementOperator @operator)
      {
        Current.PushOperator(@operator);
      }

      public StatementOperator PopOperator()
      {
        return Current.PopOperator();
      }

      #endregion

      #region Методы: вспомогательные

      /// <summary>
      /// Prints the open states outermost first, indenting each level by three spaces and adding
      /// the in-process element when it differs from the statement.
      /// </summary>
      public string PositionInfo()
      {
        Func<BaseExpressionElement, string> getValueString = item => item.ToString();
        var builder = new StringBuilder();
        string tabs = string.Empty;
        string lastValue = null;
        var stack = new List<VisitorState>();
        // Stack enumeration goes from the top; consecutive states with the same text are skipped,
        // which removes the duplicate state a math expression opens over itself.
        foreach (var state in States)
        {
          string thisValue = getValueString(state.Statement);
          if (thisValue == lastValue)
          {
            continue;
          }

          stack.Add(state);
          lastValue = thisValue;
        }

        stack.Reverse();

        foreach (var state in stack)
        {
          builder.Append(tabs);
          string expressionValue = getValueString(state.Statement);
          builder.AppendLine(expressionValue);
          tabs += "   ";
          string inProcessValue = getValueString(state.InProcess);
          if (inProcessValue != expressionValue)
          {
            builder.Append(tabs);
            builder.AppendLine(inProcessValue);
            tabs += "   ";
          }
        }

        return builder.ToString();
      }

      /// <summary>
      /// Unlike the converter's own SyntaxError, this builds an InvalidOperationException.
      /// </summary>
      private Exception SyntaxError(string message)
      {
        string positionInfo = PositionInfo();
        return new InvalidOperationException($"{message}{Environment.NewLine}Position:{Environment.NewLine}{positionInfo}");
      }

      #endregion
    }

    /// <summary>
    /// Pairs an operator with a capacity fixed at push time; null means GetCapacity decides from
    /// the operand count when the operator is reduced.
    /// </summary>
    private sealed class StatementOperator
    {
      public StatementOperator(Operator @operator, OperatorCapacity? supposedCapacity = null)
      {
        Operator = @operator;
        SupposedCapacity = supposedCapacity;
      }

      public Operator Operator { get; }

      public OperatorCapacity? SupposedCapacity { get; }
    }

    #endregion
  }
}
