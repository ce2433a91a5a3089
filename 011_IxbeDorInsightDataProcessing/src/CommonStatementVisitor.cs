using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Defines common base for statement visitors that produce <typeparamref name="TResult"/> expressions.
  /// </summary>
  /// <typeparam name="TResult">The type of the expressions produced by the visitor.</typeparam>
  public abstract partial class CommonStatementVisitor<TResult> : StatementVisitorBase
    where TResult : class
  {
    /// <summary>
    /// Базовый конструктор для наследников от данного класса,
    /// инициализирует поля <see cref="Stack"/> и <see cref="State"/> новыми экземплярами.
    /// </summary>
    /// <param name="project">
    /// The project to generate SQL against.
    /// </param>
    /// <param name="locale">
    /// The locale to use for instrumentation names.
    /// </param>
    /// <param name="variables">
    /// Dictionary of variables defined inside of the statement visirot statement.
    /// </param>
    /// <param name="parameterValues">
    /// Values falues of external parameters.
    /// </param>
    protected CommonStatementVisitor(Project project = null, string locale = null, IEnumerable<KeyValuePair<string, TResult>> variables = null, IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
      : this(new VisitorParameters<TResult>(project, locale, null, parameterValues, variables))
    {
    }

    /// <summary>
    /// Gets the <see cref="VisitorStack{TResult}"/> implementation used to store visitor data.
    /// </summary>
    protected VisitorStack<TResult> Stack { get; } = new VisitorStack<TResult>();

    /// <summary>
    /// Constructor to create new instance of the <see cref="CommonStatementVisitor{TResult}"/> class.
    /// </summary>
    /// <param name="parameters">
    /// Additinal parameters that define details of the statement conversion such as project to generate statement agains.
    /// </param>
    protected CommonStatementVisitor(VisitorParameters<TResult> parameters)
    {
      // Stack is set by its initializer before this body runs. The other constructor chains here,
      // so both get a fresh Stack and State.
      State = new VisitorState(parameters);
    }

    /// <summary>
    /// Gets state of the statement visitor which can be used for status inspection.
    /// </summary>
    protected VisitorState State { get; }

    /// <summary>
    /// Passes the visitor inside the <see cref="BaseStatement"/> structure.
    /// </summary>
    /// <typeparam name="T">
    /// The type parameterized by class that is also derves from
    /// the type parameter of the <see cref="CommonStatementVisitor{TResult}"/> class.
    /// </typeparam>
    /// <param name="statement">
    /// The block of the statement being visited.
    /// Normally statements are nested and this method can be called within another visiting process
    /// for example for <see cref="IfStatement"/>.
    /// </param>
    /// <returns>
    /// The latest expression generated which is a result of the visitor operation.
    /// </returns>
    protected T VisitStatement<T>(BaseStatement statement)
    where T : class, TResult
    {
      // Each statement opens its own block, so only expressions produced by this statement are
      // returned to the caller.
      if(statement == null) {
        throw new ArgumentNullException(nameof(statement));
      }

      // BeginBlock and EndBlock must stay paired, so nested statements such as IfStatement collect
      // only their own expressions.
      Stack.BeginBlock();
      Visit(statement);

      // Within statement level is it expected to get the latest (first) expression within block only.
      return Stack.EndBlock<T>().FirstOrDefault();
    }

    /// <summary>
    /// Gets item from a dictionary or throws an exception if no item has been found or the item is <see langword="null"/>.
    /// </summary>
    /// <param name="items">
    /// The dictionary of item to look for the item by key.
    /// </param>
    /// <param name="key">
    /// Item key.
    /// </param>
    /// <param name="element">
    /// Optional expression element instance that is used for error reporting in case an item is not found or has null value.
    /// </param>
    /// <typeparam name="TKey">
    /// The <see forcref="IDictionary{TKey,TValue}"/> key type.
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The <see forcref="IDictionary{TKey,TValue}"/> value type.
    /// </typeparam>
    protected TValue GetItem<TKey, TValue>(IDictionary<TKey, TValue> items, TKey key, BaseExpressionElement element = null)
    {
      // Missing and null values are reported separately, so a wrong key can be told apart from a
      // null that was stored.
      if(items == null) {
        throw new ArgumentNullException(nameof(items));
      }

      // Tries to get the value, throws an exception otherwise.
      if(!items.TryGetValue(key, out var value)) {
        if(element != null) {
          // With an element, the error comes from the visitor state rather than the generic
          // message below.
          throw State.ExpressionNotFound(element);
        }
        throw new InvalidOperationException($"Item with key \"{key}\" of type \"{typeof(TValue)}\" is not found.");
      }

      // Value should be cearly not null, it is considered a "decliney mastake" - caller should never add nulls to storage.
      if(value == null) {
        throw new InvalidOperationException($"Item with key \"{key}\" of type \"{typeof(TValue)}\" is null.");
      }

      return value;
    }

    /// <summary>
    /// Visits the <see cref="NewVariableOperand"/> operand.
    /// </summary>
    /// <param name="operand">
    /// The operand to visit.
    /// </param>
    public override void Visit(NewVariableOperand operand)
    {
      if(operand == null) {
        throw new ArgumentNullException(nameof(operand));
      }

      // The inner block isolates the expressions produced for the variable's value from the
      // enclosing block.
      Stack.BeginBlock();
      base.Visit(operand);

      // Single throws when visiting the operand produced no expression or more than one.
      var result = Stack.EndBlock().Single();

      // Utilize control over created variables.
      State.SetKnownVariable(operand.Name, result);

      // Roll up the variable value.
      Stack.Add(result);
    }

    /// <summary>
    /// Visits the <see cref="KnownVariable"/> operand.
    /// </summary>
    /// <param name="operand">
    /// The operand to visit.
    /// </param>
    public override void Visit(KnownVariable operand)
    {
      if(operand == null) {
        throw new ArgumentNullException(nameof(operand));
      }

      // Control over created variables should be done by the "NewVariableOperand"
      var result = State.GetKnownVariable(operand.Name, operand);
      // A reference pushes the stored expression at the current level, just as the definition
      // pushes its result.
      Stack.Add(result);
    }
  }
}
