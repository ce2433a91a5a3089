/*
 * Walks a tree of SQL layer nodes while threading a caller-chosen context value through every
 * step, so a subclass can gather or rebuild state by returning it rather than keeping fields. Each
 * node kind has an entry method that runs three steps in order, each taking the context returned
 * by the step before: a "visiting" hook, a Visit method for the node's children, and a "visited"
 * hook. Children are handed to callbacks by SqlLayerVisitors helpers, and each callback calls
 * AcceptVisitor on the item with the latest context, so the walk recurses through this same
 * visitor object. Hooks that are not overridden fall back along a chain, for example Select to
 * Query to Expression to Operand to Code, so one override can cover many node kinds. A visiting
 * hook can set continueVisiting to false to skip both the node's children and its visited hook.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
  /// <summary>
  /// Subclasses choose TContext and override only the hooks they need; every default hook and leaf
  /// Visit method returns the context it was given, so a visitor with no overrides gives back its
  /// starting context. Each step returns the context instead of storing it, so an immutable or
  /// value-type context such as an int counter works; a caller that drops a returned value loses
  /// whatever the deeper calls produced.
  /// </summary>
  public abstract class SqlLayerVisitor<TContext>
  {
    /// <summary>
    /// Root of every visiting-hook chain for code containers: it lets the walk continue and leaves
    /// the context unchanged. Overriding it reaches every node kind whose more specific hooks are
    /// left alone. Worked example: with an int context and an override returning context + 1,
    /// visiting one SQLConstant from 0 runs OnConstantVisiting, OnExpressionVisiting,
    /// OnOperandVisiting and then this method, giving 1; VisitConstant keeps 1 and the visited
    /// chain keeps 1.
    /// </summary>
    protected virtual TContext OnCodeVisiting(ISQLCodeContainer value, TContext context, out bool continueVisiting)
    {
      // continueVisiting is an out parameter, so every override must assign it; true lets the
      // children and the visited hook run.
      continueVisiting = true;
      return context;
    }

    /// <summary>
    /// Root of the visited-hook chain. It runs after a node's children, so it sees the context
    /// produced by the whole subtree, but it does not run at all for a node whose visiting hook
    /// stopped the walk.
    /// </summary>
    protected virtual TContext OnCodeVisited(ISQLCodeContainer value, TContext context)
    {
      return context;
    }

    /// <summary>
    /// Operand hooks add nothing of their own and forward to the code hooks; expression hooks and
    /// SQLOperator hooks reach the root through here.
    /// </summary>
    protected virtual TContext OnOperandVisiting(ISQLOperand value, TContext context, out bool continueVisiting)
    {
      return OnCodeVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Mirror of the operand visiting hook for the post-children side; it forwards to OnCodeVisited
    /// with the context unchanged.
    /// </summary>
    protected virtual TContext OnOperandVisited(ISQLOperand value, TContext context)
    {
      return OnCodeVisited(value, context);
    }

    /// <summary>
    /// Expression hooks are the shared fallback for many kinds, among them query hooks, OLAP
    /// dimension hooks, columns, constants, parameters, lists, cases, aliases, EXISTS nodes, math
    /// expressions and variables.
    /// </summary>
    protected virtual TContext OnExpressionVisiting(ISQLExpression value, TContext context, out bool continueVisiting)
    {
      return OnOperandVisiting(value, context, out continueVisiting);
    }

    protected virtual TContext OnExpressionVisited(ISQLExpression value, TContext context)
    {
      return OnOperandVisited(value, context);
    }

    /// <summary>
    /// OLAP dimension hooks are the fallback for date, scope and measure dimensions; from here they
    /// continue into the expression hooks.
    /// </summary>
    protected virtual TContext OnOlapDimensionVisiting(OlapDimension value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    protected virtual TContext OnOlapDimensionVisited(OlapDimension value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    /// <summary>
    /// Query hooks are the fallback for the statement kinds below, and also for SQLFunction, Union,
    /// SQLQueryBatch, SqlDirectQuery and OlapSelect; an override here therefore sees all of them
    /// unless a more specific hook is overridden too.
    /// </summary>
    protected virtual TContext OnQueryVisiting(ISQLQuery value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    protected virtual TContext OnQueryVisited(ISQLQuery value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    /// <summary>
    /// AlterTable reaches the root through the query, expression, operand and code hooks in that
    /// order.
    /// </summary>
    protected virtual TContext OnAlterTableVisiting(
      AlterTable value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Visits the AlterTable's children by folding them into one context. The lambda captures
    /// currentContext, gives each item's AcceptVisitor the context left by the item before, and
    /// stores the result. Which items are passed and in what order is decided by
    /// SqlLayerVisitors.VisitAlterTable; if it passes none, the incoming context is returned as is.
    /// Trace: starting from 0 with two children that each add 1, the context becomes 1, then 2, and
    /// 2 is returned.
    /// </summary>
    protected virtual TContext VisitAlterTable(AlterTable value, TContext context)
    {
      TContext currentContext = context;
      // The lambda writes to the captured local and not to the parameter, so after the helper
      // returns, currentContext holds the context from the last child visited.
      SqlLayerVisitors.VisitAlterTable(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnAlterTableVisited(AlterTable value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    /// <summary>
    /// Entry for AlterTable nodes. The visiting hook runs first, then VisitAlterTable, then
    /// OnAlterTableVisited, each getting the context the step before returned. The other entry
    /// methods in this class follow the same shape.
    /// </summary>
    internal TContext VisitAlterTableValue(AlterTable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnAlterTableVisiting(value, context, out continueVisiting);
      // Returning here skips both the children and the visited hook, so a subclass that opens
      // something in a visiting hook and closes it in the matching visited hook must not stop the
      // walk between the two.
      if (!continueVisiting)
        return visitingContext;
      // Children start from the context the visiting hook returned, not from the caller's context,
      // so changes made before descending are seen by every child.
      TContext visitedContext = VisitAlterTable(value, visitingContext);
      // The visited hook receives the context after all children, so work done here can use totals
      // gathered from the subtree.
      return OnAlterTableVisited(value, visitedContext);
    }

    /// <summary>
    /// AutoIncrementValue hooks fall back to the expression hooks, not the query hooks.
    /// </summary>
    protected virtual TContext OnAutoIncrementValueVisiting(
      AutoIncrementValue value,
      TContext context,
      out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// AutoIncrementValue is treated as a leaf: the default passes the context through without
    /// visiting any children, so only its hooks see it unless a subclass overrides this method to
    /// descend.
    /// </summary>
    protected virtual TContext VisitAutoIncrementValue(AutoIncrementValue value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnAutoIncrementValueVisited(AutoIncrementValue value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    /// <summary>
    /// Entry for AutoIncrementValue; with default hooks the result equals the incoming context.
    /// </summary>
    internal TContext VisitAutoIncrementValueValue(AutoIncrementValue value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnAutoIncrementValueVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitAutoIncrementValue(value, visitingContext);
      return OnAutoIncrementValueVisited(value, visitedContext);
    }

    /// <summary>
    /// CreateIndex falls back to the query hooks like the other schema statements here.
    /// </summary>
    protected virtual TContext OnCreateIndexVisiting(
      CreateIndex value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the CreateIndex children supplied by SqlLayerVisitors.VisitCreateIndex into one
    /// context, in the order the helper calls the callback.
    /// </summary>
    protected virtual TContext VisitCreateIndex(CreateIndex value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitCreateIndex(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnCreateIndexVisited(CreateIndex value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    /// <summary>
    /// Entry for CreateIndex nodes: visiting hook, children, visited hook, with early return when
    /// the visiting hook stops the walk.
    /// </summary>
    internal TContext VisitCreateIndexValue(CreateIndex value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnCreateIndexVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitCreateIndex(value, visitingContext);
      return OnCreateIndexVisited(value, visitedContext);
    }

    /// <summary>
    /// CreateTable also falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnCreateTableVisiting(
      CreateTable value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the CreateTable children supplied by SqlLayerVisitors.VisitCreateTable, each child
    /// starting from the context the previous one returned.
    /// </summary>
    protected virtual TContext VisitCreateTable(CreateTable value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitCreateTable(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnCreateTableVisited(CreateTable value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitCreateTableValue(CreateTable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnCreateTableVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitCreateTable(value, visitingContext);
      return OnCreateTableVisited(value, visitedContext);
    }

    /// <summary>
    /// Delete falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnDeleteVisiting(Delete value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the Delete children supplied by SqlLayerVisitors.VisitDelete into the context.
    /// </summary>
    protected virtual TContext VisitDelete(Delete value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitDelete(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnDeleteVisited(Delete value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitDeleteValue(Delete value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnDeleteVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitDelete(value, visitingContext);
      return OnDeleteVisited(value, visitedContext);
    }

    /// <summary>
    /// DropIndex falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnDropIndexVisiting(
      DropIndex value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the DropIndex children supplied by SqlLayerVisitors.VisitDropIndex.
    /// </summary>
    protected virtual TContext VisitDropIndex(DropIndex value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitDropIndex(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnDropIndexVisited(DropIndex value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitDropIndexValue(DropIndex value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnDropIndexVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitDropIndex(value, visitingContext);
      return OnDropIndexVisited(value, visitedContext);
    }

    /// <summary>
    /// DropTable falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnDropTableVisiting(
      DropTable value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the DropTable children supplied by SqlLayerVisitors.VisitDropTable.
    /// </summary>
    protected virtual TContext VisitDropTable(DropTable value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitDropTable(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnDropTableVisited(DropTable value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitDropTableValue(DropTable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnDropTableVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitDropTable(value, visitingContext);
      return OnDropTableVisited(value, visitedContext);
    }

    /// <summary>
    /// Join hooks go straight to the code hooks and skip the operand, expression and query levels,
    /// so overriding OnExpressionVisiting or OnQueryVisiting does not see joins.
    /// </summary>
    protected virtual TContext OnJoinVisiting(Join value, TContext context, out bool continueVisiting)
    {
      return OnCodeVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the Join children supplied by SqlLayerVisitors.VisitJoin; the expressions or tables
    /// found there still go through their own hook chains.
    /// </summary>
    protected virtual TContext VisitJoin(Join value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitJoin(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnJoinVisited(Join value, TContext context)
    {
      return OnCodeVisited(value, context);
    }

    /// <summary>
    /// Entry for Join nodes; stopping in OnJoinVisiting skips everything the join holds.
    /// </summary>
    internal TContext VisitJoinValue(Join value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnJoinVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitJoin(value, visitingContext);
      return OnJoinVisited(value, visitedContext);
    }

    /// <summary>
    /// Insert falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnInsertVisiting(Insert value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Insert uses two callbacks that share one captured context. Visitable items go through
    /// AcceptVisitor, while each inserted row, a list of expressions, goes through
    /// VisitInsertingRowValue and so gets its own row hooks. Whatever order
    /// SqlLayerVisitors.VisitInsert uses to call the two callbacks, the context flows through every
    /// call in that order.
    /// </summary>
    protected virtual TContext VisitInsert(Insert value, TContext context)
    {
      TContext currentContext = context;
      // Both lambdas assign the same currentContext, so a row visited after an item starts from
      // that item's result and the reverse, with nothing lost between them.
      SqlLayerVisitors.VisitInsert(value, (item => currentContext = item.AcceptVisitor(this, currentContext)), (item => currentContext = VisitInsertingRowValue(item, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnInsertVisited(Insert value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitInsertValue(Insert value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnInsertVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitInsert(value, visitingContext);
      return OnInsertVisited(value, visitedContext);
    }

    /// <summary>
    /// Row hooks do not forward to the code hooks, because a row is a plain list rather than a code
    /// container; an override of OnCodeVisiting sees the row's expressions but not the row itself.
    /// </summary>
    protected virtual TContext OnInsertingRowVisiting(
      IReadOnlyList<ISQLExpression> value,
      TContext context,
      out bool continueVisiting)
    {
      // Default lets the row's expressions be visited and leaves the context unchanged.
      continueVisiting = true;
      return context;
    }

    /// <summary>
    /// Folds each expression of the row, as supplied by SqlLayerVisitors.VisitInsertingRow, through
    /// its AcceptVisitor. An empty row gives back the incoming context.
    /// </summary>
    protected virtual TContext VisitInsertingRow(IReadOnlyList<ISQLExpression> value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitInsertingRow(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnInsertingRowVisited(IReadOnlyList<ISQLExpression> value, TContext context)
    {
      return context;
    }

    /// <summary>
    /// Entry for one inserted row, called from the second VisitInsert callback rather than through
    /// AcceptVisitor; returning false from the row visiting hook skips that row's expressions only,
    /// and the Insert walk carries on.
    /// </summary>
    internal TContext VisitInsertingRowValue(IReadOnlyList<ISQLExpression> value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnInsertingRowVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitInsertingRow(value, visitingContext);
      return OnInsertingRowVisited(value, visitedContext);
    }

    /// <summary>
    /// OrderByItem hooks go straight to the code hooks, like Join.
    /// </summary>
    protected virtual TContext OnOrderByItemVisiting(
      OrderByItem value,
      TContext context,
      out bool continueVisiting)
    {
      return OnCodeVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the OrderByItem children supplied by SqlLayerVisitors.VisitOrderByItem.
    /// </summary>
    protected virtual TContext VisitOrderByItem(OrderByItem value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitOrderByItem(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnOrderByItemVisited(OrderByItem value, TContext context)
    {
      return OnCodeVisited(value, context);
    }

    internal TContext VisitOrderByItemValue(OrderByItem value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOrderByItemVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOrderByItem(value, visitingContext);
      return OnOrderByItemVisited(value, visitedContext);
    }

    /// <summary>
    /// RenameColumn falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnRenameColumnVisiting(
      RenameColumn value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the RenameColumn children supplied by SqlLayerVisitors.VisitRenameColumn.
    /// </summary>
    protected virtual TContext VisitRenameColumn(RenameColumn value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitRenameColumn(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnRenameColumnVisited(RenameColumn value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitRenameColumnValue(RenameColumn value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnRenameColumnVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitRenameColumn(value, visitingContext);
      return OnRenameColumnVisited(value, visitedContext);
    }

    /// <summary>
    /// RenameIndex falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnRenameIndexVisiting(
      RenameIndex value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the RenameIndex children supplied by SqlLayerVisitors.VisitRenameIndex.
    /// </summary>
    protected virtual TContext VisitRenameIndex(RenameIndex value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitRenameIndex(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnRenameIndexVisited(RenameIndex value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitRenameIndexValue(RenameIndex value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnRenameIndexVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitRenameIndex(value, visitingContext);
      return OnRenameIndexVisited(value, visitedContext);
    }

    /// <summary>
    /// RenameTable falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnRenameTableVisiting(
      RenameTable value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the RenameTable children supplied by SqlLayerVisitors.VisitRenameTable.
    /// </summary>
    protected virtual TContext VisitRenameTable(RenameTable value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitRenameTable(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnRenameTableVisited(RenameTable value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitRenameTableValue(RenameTable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnRenameTableVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitRenameTable(value, visitingContext);
      return OnRenameTableVisited(value, visitedContext);
    }

    /// <summary>
    /// Select falls back to the query hooks; Select, Query, Expression, Operand and Code form the
    /// longest fallback path for a statement here.
    /// </summary>
    protected virtual TContext OnSelectVisiting(Select value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the Select children supplied by SqlLayerVisitors.VisitSelect; nested queries among
    /// them recurse through their own entry methods with the current context.
    /// </summary>
    protected virtual TContext VisitSelect(Select value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitSelect(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnSelectVisited(Select value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    /// <summary>
    /// Entry for Select nodes; a visiting override that sets continueVisiting to false keeps the
    /// walk out of the whole Select subtree.
    /// </summary>
    internal TContext VisitSelectValue(Select value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnSelectVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitSelect(value, visitingContext);
      return OnSelectVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLCase falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnCaseVisiting(SQLCase value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// A CASE node holds plain visitable items, folded through AcceptVisitor, and WHEN pairs, sent
    /// through VisitWhenValue so each pair gets its own hooks. Both callbacks write the same
    /// captured context, so it flows through items and pairs in the order
    /// SqlLayerVisitors.VisitCase calls them.
    /// </summary>
    protected virtual TContext VisitCase(SQLCase value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitCase(value, (item => currentContext = item.AcceptVisitor(this, currentContext)), (item => currentContext = VisitWhenValue(item, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnCaseVisited(SQLCase value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitCaseValue(SQLCase value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnCaseVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitCase(value, visitingContext);
      return OnCaseVisited(value, visitedContext);
    }

    /// <summary>
    /// WHEN hooks do not forward to the code hooks, because a KeyValuePair of two expressions is
    /// not a code container; the default continues and leaves the context unchanged.
    /// </summary>
    protected virtual TContext OnWhenVisiting(
      KeyValuePair<ISQLExpression, ISQLExpression> value,
      TContext context,
      out bool continueVisiting)
    {
      continueVisiting = true;
      return context;
    }

    /// <summary>
    /// Folds whatever expressions SqlLayerVisitors.VisitWhen yields from the pair, each through its
    /// AcceptVisitor.
    /// </summary>
    protected virtual TContext VisitWhen(KeyValuePair<ISQLExpression, ISQLExpression> value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitWhen(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnWhenVisited(KeyValuePair<ISQLExpression, ISQLExpression> value, TContext context)
    {
      return context;
    }

    /// <summary>
    /// Entry for one WHEN pair; stopping here skips only that pair's expressions, and the enclosing
    /// CASE continues.
    /// </summary>
    internal TContext VisitWhenValue(KeyValuePair<ISQLExpression, ISQLExpression> value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnWhenVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitWhen(value, visitingContext);
      return OnWhenVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLColumn falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnColumnVisiting(SQLColumn value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Columns are not leaves: the children supplied by SqlLayerVisitors.VisitColumn are folded
    /// into the context.
    /// </summary>
    protected virtual TContext VisitColumn(SQLColumn value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitColumn(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnColumnVisited(SQLColumn value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitColumnValue(SQLColumn value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnColumnVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitColumn(value, visitingContext);
      return OnColumnVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLConstant falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnConstantVisiting(SQLConstant value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Constants are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitConstant(SQLConstant value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnConstantVisited(SQLConstant value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitConstantValue(SQLConstant value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnConstantVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitConstant(value, visitingContext);
      return OnConstantVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLDirectExpression falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnDirectExpressionVisiting(
      SQLDirectExpression value,
      TContext context,
      out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Direct expressions are leaves; nothing inside them is visited by default.
    /// </summary>
    protected virtual TContext VisitDirectExpression(SQLDirectExpression value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnDirectExpressionVisited(SQLDirectExpression value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitDirectExpressionValue(SQLDirectExpression value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnDirectExpressionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitDirectExpression(value, visitingContext);
      return OnDirectExpressionVisited(value, visitedContext);
    }

    /// <summary>
    /// SqlExists falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnExistsVisiting(SqlExists value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the SqlExists children supplied by SqlLayerVisitors.VisitExists, so a subquery inside
    /// is walked with the current context.
    /// </summary>
    protected virtual TContext VisitExists(SqlExists value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitExists(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnExistsVisited(SqlExists value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitExistsValue(SqlExists value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnExistsVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitExists(value, visitingContext);
      return OnExistsVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLList falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnListVisiting(SQLList value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the SQLList children supplied by SqlLayerVisitors.VisitList; an empty list returns the
    /// incoming context.
    /// </summary>
    protected virtual TContext VisitList(SQLList value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitList(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnListVisited(SQLList value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitListValue(SQLList value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnListVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitList(value, visitingContext);
      return OnListVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLMathExpression falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnMathExpressionVisiting(
      SQLMathExpression value,
      TContext context,
      out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the operands supplied by SqlLayerVisitors.VisitMathExpression; an operator among them
    /// goes through the SQLOperator entry.
    /// </summary>
    protected virtual TContext VisitMathExpression(SQLMathExpression value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitMathExpression(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnMathExpressionVisited(SQLMathExpression value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitMathExpressionValue(SQLMathExpression value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnMathExpressionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitMathExpression(value, visitingContext);
      return OnMathExpressionVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLFunction falls back to the query hooks rather than straight to the expression hooks, so
    /// an override of OnQueryVisiting also sees functions.
    /// </summary>
    protected virtual TContext OnFunctionVisiting(SQLFunction value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the SQLFunction children supplied by SqlLayerVisitors.VisitFunction.
    /// </summary>
    protected virtual TContext VisitFunction(SQLFunction value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitFunction(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnFunctionVisited(SQLFunction value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitFunctionValue(SQLFunction value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnFunctionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitFunction(value, visitingContext);
      return OnFunctionVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLObjectWithAlias falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnAliasVisiting(SQLObjectWithAlias value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the children supplied by SqlLayerVisitors.VisitAlias, so the aliased object is walked
    /// as well.
    /// </summary>
    protected virtual TContext VisitAlias(SQLObjectWithAlias value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitAlias(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnAliasVisited(SQLObjectWithAlias value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitAliasValue(SQLObjectWithAlias value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnAliasVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitAlias(value, visitingContext);
      return OnAliasVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLOperator goes from its own hooks straight to the operand hooks and skips the expression
    /// level, so an override of OnExpressionVisiting does not see operators.
    /// </summary>
    protected virtual TContext OnOperatorVisiting(SQLOperator value, TContext context, out bool continueVisiting)
    {
      return OnOperandVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Operators are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitOperator(SQLOperator value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnOperatorVisited(SQLOperator value, TContext context)
    {
      return OnOperandVisited(value, context);
    }

    internal TContext VisitOperatorValue(SQLOperator value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOperatorVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOperator(value, visitingContext);
      return OnOperatorVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLParameter falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnParameterVisiting(SQLParameter value, TContext context, out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Parameters are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitParameter(SQLParameter value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnParameterVisited(SQLParameter value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitParameterValue(SQLParameter value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnParameterVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitParameter(value, visitingContext);
      return OnParameterVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLTable hooks go straight to the code hooks, skipping the expression and query levels.
    /// </summary>
    protected virtual TContext OnTableVisiting(SQLTable value, TContext context, out bool continueVisiting)
    {
      return OnCodeVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Tables are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitTable(SQLTable value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnTableVisited(SQLTable value, TContext context)
    {
      return OnCodeVisited(value, context);
    }

    internal TContext VisitTableValue(SQLTable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnTableVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitTable(value, visitingContext);
      return OnTableVisited(value, visitedContext);
    }

    /// <summary>
    /// SQLQueryBatch falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnQueryBatchVisiting(
      SQLQueryBatch value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the batch entries supplied by SqlLayerVisitors.VisitQueryBatch, so each one starts
    /// from the context the previous one returned.
    /// </summary>
    protected virtual TContext VisitQueryBatch(SQLQueryBatch value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitQueryBatch(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnQueryBatchVisited(SQLQueryBatch value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitQueryBatchValue(SQLQueryBatch value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnQueryBatchVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitQueryBatch(value, visitingContext);
      return OnQueryBatchVisited(value, visitedContext);
    }

    /// <summary>
    /// TruncateTable falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnTruncateTableVisiting(
      TruncateTable value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the TruncateTable children supplied by SqlLayerVisitors.VisitTruncateTable.
    /// </summary>
    protected virtual TContext VisitTruncateTable(TruncateTable value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitTruncateTable(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnTruncateTableVisited(TruncateTable value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitTruncateTableValue(TruncateTable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnTruncateTableVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitTruncateTable(value, visitingContext);
      return OnTruncateTableVisited(value, visitedContext);
    }

    /// <summary>
    /// Union falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnUnionVisiting(Union value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the parts of the union supplied by SqlLayerVisitors.VisitUnion, threading the context
    /// from one part to the next.
    /// </summary>
    protected virtual TContext VisitUnion(Union value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitUnion(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnUnionVisited(Union value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitUnionValue(Union value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnUnionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitUnion(value, visitingContext);
      return OnUnionVisited(value, visitedContext);
    }

    /// <summary>
    /// Update falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnUpdateVisiting(Update value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Update uses two callbacks sharing one captured context: visitable items go through
    /// AcceptVisitor, and each SET pair of column and expression goes through VisitSetValue so it
    /// gets its own hooks.
    /// </summary>
    protected virtual TContext VisitUpdate(Update value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitUpdate(value, (item => currentContext = item.AcceptVisitor(this, currentContext)), (item => currentContext = VisitSetValue(item, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnUpdateVisited(Update value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitUpdateValue(Update value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnUpdateVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitUpdate(value, visitingContext);
      return OnUpdateVisited(value, visitedContext);
    }

    /// <summary>
    /// SET hooks do not forward to the code hooks, because the pair is a KeyValuePair rather than a
    /// code container; the default continues and leaves the context unchanged.
    /// </summary>
    protected virtual TContext OnSetVisiting(
      KeyValuePair<SQLColumn, ISQLExpression> value,
      TContext context,
      out bool continueVisiting)
    {
      continueVisiting = true;
      return context;
    }

    /// <summary>
    /// Folds whatever SqlLayerVisitors.VisitSet yields from the pair, each through its
    /// AcceptVisitor.
    /// </summary>
    protected virtual TContext VisitSet(KeyValuePair<SQLColumn, ISQLExpression> value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitSet(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnSetVisited(KeyValuePair<SQLColumn, ISQLExpression> value, TContext context)
    {
      return context;
    }

    /// <summary>
    /// Entry for one SET pair; stopping here skips only this assignment, and the Update walk
    /// continues.
    /// </summary>
    internal TContext VisitSetValue(KeyValuePair<SQLColumn, ISQLExpression> value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnSetVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitSet(value, visitingContext);
      return OnSetVisited(value, visitedContext);
    }

    /// <summary>
    /// SqlDirectQuery falls back to the query hooks.
    /// </summary>
    protected virtual TContext OnDirectQueryVisiting(
      SqlDirectQuery value,
      TContext context,
      out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Direct queries are leaves; nothing inside them is walked by default.
    /// </summary>
    protected virtual TContext VisitDirectQuery(SqlDirectQuery value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnDirectQueryVisited(SqlDirectQuery value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitDirectQueryValue(SqlDirectQuery value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnDirectQueryVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitDirectQuery(value, visitingContext);
      return OnDirectQueryVisited(value, visitedContext);
    }

    /// <summary>
    /// SqlVariable falls back to the expression hooks.
    /// </summary>
    protected virtual TContext OnVariableVisiting(
      SqlVariable value,
      TContext context,
      out bool continueVisiting)
    {
      return OnExpressionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Variables are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitVariable(SqlVariable value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnVariableVisited(SqlVariable value, TContext context)
    {
      return OnExpressionVisited(value, context);
    }

    internal TContext VisitVariableValue(SqlVariable value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnVariableVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitVariable(value, visitingContext);
      return OnVariableVisited(value, visitedContext);
    }

    /// <summary>
    /// OlapCube hooks go straight to the code hooks.
    /// </summary>
    protected virtual TContext OnOlapCubeVisiting(OlapCube value, TContext context, out bool continueVisiting)
    {
      return OnCodeVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Cubes are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitOlapCube(OlapCube value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnOlapCubeVisited(OlapCube value, TContext context)
    {
      return OnCodeVisited(value, context);
    }

    internal TContext VisitOlapCubeValue(OlapCube value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOlapCubeVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOlapCube(value, visitingContext);
      return OnOlapCubeVisited(value, visitedContext);
    }

    /// <summary>
    /// OlapDateDimension hooks fall back to the OLAP dimension hooks, then the expression hooks.
    /// </summary>
    protected virtual TContext OnOlapDateDimensionVisiting(
      OlapDateDimension value,
      TContext context,
      out bool continueVisiting)
    {
      return OnOlapDimensionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Date dimensions are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitOlapDateDimension(OlapDateDimension value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnOlapDateDimensionVisited(OlapDateDimension value, TContext context)
    {
      return OnOlapDimensionVisited(value, context);
    }

    internal TContext VisitOlapDateDimensionValue(OlapDateDimension value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOlapDateDimensionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOlapDateDimension(value, visitingContext);
      return OnOlapDateDimensionVisited(value, visitedContext);
    }

    /// <summary>
    /// OlapScopeDimension hooks also fall back to the OLAP dimension hooks.
    /// </summary>
    protected virtual TContext OnOlapScopeDimensionVisiting(
      OlapScopeDimension value,
      TContext context,
      out bool continueVisiting)
    {
      return OnOlapDimensionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Scope dimensions are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitOlapScopeDimension(OlapScopeDimension value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnOlapScopeDimensionVisited(OlapScopeDimension value, TContext context)
    {
      return OnOlapDimensionVisited(value, context);
    }

    internal TContext VisitOlapScopeDimensionValue(OlapScopeDimension value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOlapScopeDimensionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOlapScopeDimension(value, visitingContext);
      return OnOlapScopeDimensionVisited(value, visitedContext);
    }

    /// <summary>
    /// OlapMeasure hooks fall back to the OLAP dimension hooks, so an override of
    /// OnOlapDimensionVisiting also sees measures.
    /// </summary>
    protected virtual TContext OnOlapMeasureVisiting(
      OlapMeasure value,
      TContext context,
      out bool continueVisiting)
    {
      return OnOlapDimensionVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Measures are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitOlapMeasure(OlapMeasure value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnOlapMeasureVisited(OlapMeasure value, TContext context)
    {
      return OnOlapDimensionVisited(value, context);
    }

    internal TContext VisitOlapMeasureValue(OlapMeasure value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOlapMeasureVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOlapMeasure(value, visitingContext);
      return OnOlapMeasureVisited(value, visitedContext);
    }

    /// <summary>
    /// OlapSelect falls back to the query hooks, not to the OLAP dimension hooks.
    /// </summary>
    protected virtual TContext OnOlapSelectVisiting(OlapSelect value, TContext context, out bool continueVisiting)
    {
      return OnQueryVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Folds the OlapSelect children supplied by SqlLayerVisitors.VisitOlapSelect, so dimensions
    /// and measures among them go through their own entries.
    /// </summary>
    protected virtual TContext VisitOlapSelect(OlapSelect value, TContext context)
    {
      TContext currentContext = context;
      SqlLayerVisitors.VisitOlapSelect(value, (item => currentContext = item.AcceptVisitor(this, currentContext)));
      return currentContext;
    }

    protected virtual TContext OnOlapSelectVisited(OlapSelect value, TContext context)
    {
      return OnQueryVisited(value, context);
    }

    internal TContext VisitOlapSelectValue(OlapSelect value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnOlapSelectVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitOlapSelect(value, visitingContext);
      return OnOlapSelectVisited(value, visitedContext);
    }

    /// <summary>
    /// Custom expression hooks take any ISQLCodeContainer and go straight to the code hooks.
    /// </summary>
    protected virtual TContext OnCustomExpressionVisiting(
      ISQLCodeContainer value,
      TContext context,
      out bool continueVisiting)
    {
      return OnCodeVisiting(value, context, out continueVisiting);
    }

    /// <summary>
    /// Custom expressions are leaves; the default passes the context through.
    /// </summary>
    protected virtual TContext VisitCustomExpression(ISQLCodeContainer value, TContext context)
    {
      return context;
    }

    protected virtual TContext OnCustomExpressionVisited(ISQLCodeContainer value, TContext context)
    {
      return OnCodeVisited(value, context);
    }

    /// <summary>
    /// Entry for custom expressions. Unlike the other entry methods it is public, so code outside
    /// this assembly can call it, and it follows the same three-step shape.
    /// </summary>
    public TContext VisitCustomExpressionValue(ISQLCodeContainer value, TContext context)
    {
      bool continueVisiting;
      TContext visitingContext = OnCustomExpressionVisiting(value, context, out continueVisiting);
      if (!continueVisiting)
        return visitingContext;
      TContext visitedContext = VisitCustomExpression(value, visitingContext);
      return OnCustomExpressionVisited(value, visitedContext);
    }

    /// <summary>
    /// Public starting point of a walk. It hands the node and the starting context to the node's
    /// own AcceptVisitor and returns the final context.
    /// </summary>
    public TContext Visit(ISQLCodeContainer value, TContext context)
    {
      // A null root is rejected with ArgumentNullException before any hook runs.
      if (value == null)
        throw new ArgumentNullException("value");
      // The explicit cast throws InvalidCastException if the node does not implement
      // ISqlLayerVisitable; no hook runs in that case either.
      return ((ISqlLayerVisitable)value).AcceptVisitor(this, context);
    }
  }
}
