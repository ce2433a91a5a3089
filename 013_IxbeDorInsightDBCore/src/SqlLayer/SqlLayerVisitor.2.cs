using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    ///     Visitor to use in the Sql Layer
    /// </summary>
    /// <remarks>
    ///     This call includes default implementation for all values.
    ///     If you want a different functionality you can override.
    /// </remarks>
    /// <typeparam name="TContext">type of context to present about this visit</typeparam>
    public abstract class SqlLayerVisitor<TContext>
    {
        /// <summary>
        ///     Called when visting a code
        /// </summary>
        /// <param name="value">code value</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking into the contents of the code</param>
        /// <returns></returns>
        protected virtual TContext OnCodeVisiting(ISqlCode value, TContext context, out bool continueVisiting)
        {
            // Default for every hook chain that reaches this base: the node's children are walked.
            // A subclass that sets this to false here stops the descent for every node type whose
            // Visiting hook ends up delegating to this method. That applies unless that type's own
            // hook is overridden without calling base.
            continueVisiting = true;
            // The context is returned unchanged, so a visitor that overrides nothing returns the
            // caller's context from Visit exactly as it was passed in.
            return context;
        }

        /// <summary>
        ///     Called after visiting a code (and its contents)
        /// </summary>
        /// <param name="value">code value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnCodeVisited(ISqlCode value, TContext context)
        {
            // This is the end of every "Visited" delegation chain. Whatever it returns becomes the
            // result of the node's Visit...Value call and is passed on to the next sibling.
            return context;
        }

        /// <summary>
        ///     Called when visiting an operand
        /// </summary>
        /// <param name="value">operand value</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the operand?</param>
        /// <returns></returns>
        protected virtual TContext OnOperandVisiting(ISqlOperand value, TContext context, out bool continueVisiting)
        {
            // An operand hook falls back to the generic code hook. Overriding OnCodeVisiting
            // therefore also intercepts operands, operators and every expression-derived node
            // unless a more specific override stops the chain.
            return OnCodeVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Called after visting an operand (and its contents
        /// </summary>
        /// <param name="value">operand value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOperandVisited(ISqlOperand value, TContext context)
        {
            // This mirrors the Visiting delegation, so each Visiting/Visited pair climbs the same
            // chain. A subclass that keeps a stack in the generic hooks stays balanced only if
            // both overrides call base.
            return OnCodeVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an expression
        /// </summary>
        /// <param name="value">expression value</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visting the contents of the expression</param>
        /// <returns></returns>
        protected virtual TContext OnExpressionVisiting(ISqlExpression value, TContext context,
                                                        out bool continueVisiting)
        {
            // Expressions climb to the operand hook and then to the code hook. Chain for a select:
            // OnSelectVisiting, then OnQueryVisiting, OnExpressionVisiting, OnOperandVisiting and
            // OnCodeVisiting.
            return OnOperandVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Called after visiting an expression (and its contents)
        /// </summary>
        /// <param name="value">expression value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnExpressionVisited(ISqlExpression value, TContext context)
        {
            // This mirrors OnExpressionVisiting, so the after-hook chain matches the before-hook
            // chain level for level.
            return OnOperandVisited(value, context);
        }

        /// <summary>
        /// Shared intermediate hook for the date dimension, scope dimension and measure hooks,
        /// which all delegate here. It has no Visit method or Visit...Value dispatcher of its own,
        /// so it only runs through those subtypes.
        /// </summary>
        protected virtual TContext OnOlapDimensionVisiting(OlapDimension value, TContext context,
                                                           out bool continueVisiting)
        {
            // A dimension counts as an expression in the hook chain, so expression-level overrides
            // also see all three dimension kinds.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        /// The after-hook for the three dimension kinds. It is reached only from their Visited
        /// overrides, and only when their Visiting chain left continueVisiting true.
        /// </summary>
        protected virtual TContext OnOlapDimensionVisited(OlapDimension value, TContext context)
        {
            // This mirrors OnOlapDimensionVisiting so the chain levels stay paired.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a query
        /// </summary>
        /// <param name="value">query value</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue vising the contents of the query</param>
        /// <returns></returns>
        protected virtual TContext OnQueryVisiting(ISqlQuery value, TContext context, out bool continueVisiting)
        {
            // Every statement type and functions, unions, batches and both OLAP/SAP BW selects
            // route through here. One override therefore covers all query-shaped nodes.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Called after visiting a query (and its contents)
        /// </summary>
        /// <param name="value">query value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnQueryVisited(ISqlQuery value, TContext context)
        {
            // This mirrors OnQueryVisiting. It runs only for queries whose Visiting chain left
            // continueVisiting true.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an alter table statement
        /// </summary>
        /// <param name="value">alter table statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the alter table statement?</param>
        /// <returns></returns>
        protected virtual TContext OnAlterTableVisiting(SqlAlterTable value, TContext context, out bool continueVisiting)
        {
            // Reaching this hook from the Visit...Value dispatcher means the statement itself is
            // being entered. Setting continueVisiting to false skips both VisitAlterTable and
            // OnAlterTableVisited.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the alter table statement
        /// </summary>
        /// <param name="value">alter table statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitAlterTable(SqlAlterTable value, TContext context)
        {
            // Local copy captured by the lambda below. Each child's AcceptVisitor result is
            // written back into it, so the context threads from one child into the next instead of
            // every child seeing the original.
            TContext ctx                  = context;
            // The lambda both reads and reassigns ctx. Child N+1 receives what child N returned.
            // Passing `context` instead would drop every child's changes except the last.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The order in which children are visited is decided by the SqlLayerVisitors helper.
            // An override that needs a different order can walk the children itself without
            // calling base.
            SqlLayerVisitors.VisitAlterTable(value, visitAction);
            // Returns the context after the last child. With no children, this is the same context
            // that was passed in.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an alter table statement (and its contents)
        /// </summary>
        /// <param name="value">alter table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnAlterTableVisited(SqlAlterTable value, TContext context)
        {
            // This is only called when OnAlterTableVisiting allowed descent. It receives the
            // context produced by the child walk, not the one from before it.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an auto increment value
        /// </summary>
        /// <param name="value">auto increment value</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the auto increment value?</param>
        /// <returns></returns>
        protected virtual TContext OnAutoIncrementValueVisiting(SqlAutoIncrementValue value, TContext context,
                                                                out bool continueVisiting)
        {
            // An auto increment value enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of an auto increment value
        /// </summary>
        /// <param name="value">auto increment value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitAutoIncrementValue(SqlAutoIncrementValue value, TContext context)
        {
            // This node has no children to walk here, so the context passes straight from the
            // Visiting hook to the Visited hook.
            return context;
        }

        /// <summary>
        ///     Called after visiting an auto increment value (and its contents)
        /// </summary>
        /// <param name="value">auto increment value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnAutoIncrementValueVisited(SqlAutoIncrementValue value, TContext context)
        {
            // With no child walk, this receives the Visiting hook's context unchanged unless
            // VisitAutoIncrementValue is overridden.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a create index statement
        /// </summary>
        /// <param name="value">create index statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the create index statement</param>
        /// <returns></returns>
        protected virtual TContext OnCreateIndexVisiting(SqlCreateIndex value, TContext context,
                                                         out bool continueVisiting)
        {
            // A create index statement is treated as a query by the hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the create index statement
        /// </summary>
        /// <param name="value">create index statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitCreateIndex(SqlCreateIndex value, TContext context)
        {
            // Captured and reassigned by the lambda so children see each other's context updates
            // in visiting order.
            TContext ctx                  = context;
            // Each child reenters the visitor through AcceptVisitor, which dispatches to the
            // matching Visit...Value method and so runs the full hook cycle for that child.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order comes from SqlLayerVisitors, not from this class.
            SqlLayerVisitors.VisitCreateIndex(value, visitAction);
            // With no children, the input context is returned.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an create index statement (and its contents)
        /// </summary>
        /// <param name="value">create index</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnCreateIndexVisited(SqlCreateIndex value, TContext context)
        {
            // This receives the context after all children have been visited.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a create table statement
        /// </summary>
        /// <param name="value">create table statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the create table statement</param>
        /// <returns></returns>
        protected virtual TContext OnCreateTableVisiting(SqlCreateTable value, TContext context, out bool continueVisiting)
        {
            // A create table statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the create table statement
        /// </summary>
        /// <param name="value">create table statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitCreateTable(SqlCreateTable value, TContext context)
        {
            // The child walk threads one context through all children in order. See
            // VisitAlterTable for the pattern.
            TContext ctx                  = context;
            // The reassignment inside the lambda is what carries each child's result forward.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The set of children and their order are defined by
            // SqlLayerVisitors.VisitCreateTable.
            SqlLayerVisitors.VisitCreateTable(value, visitAction);
            // This is the context after the last child, or the input context if no children were
            // reported.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an create table statement (and its contents)
        /// </summary>
        /// <param name="value">create table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnCreateTableVisited(SqlCreateTable value, TContext context)
        {
            // This runs only when descent was allowed, and receives the post-walk context.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a delete statement
        /// </summary>
        /// <param name="value">delete statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the delete statement</param>
        /// <returns></returns>
        protected virtual TContext OnDeleteVisiting(SqlDelete value, TContext context, out bool continueVisiting)
        {
            // A delete statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the delete statement
        /// </summary>
        /// <param name="value">delete statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitDelete(SqlDelete value, TContext context)
        {
            // Shared mutable context for the child walk. The lambda updates it after each child.
            TContext ctx                  = context;
            // Children dispatch back through this same visitor instance, so overrides on this
            // subclass apply at every depth.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is determined by SqlLayerVisitors.VisitDelete.
            SqlLayerVisitors.VisitDelete(value, visitAction);
            // This is the accumulated context after all children.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an delete statement (and its contents)
        /// </summary>
        /// <param name="value">delete</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnDeleteVisited(SqlDelete value, TContext context)
        {
            // This is skipped entirely when OnDeleteVisiting set continueVisiting to false.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a drop index statement
        /// </summary>
        /// <param name="value">drop index statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the drop index statement</param>
        /// <returns></returns>
        protected virtual TContext OnDropIndexVisiting(SqlDropIndex value, TContext context, out bool continueVisiting)
        {
            // A drop index statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the drop index statement
        /// </summary>
        /// <param name="value">drop index statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitDropIndex(SqlDropIndex value, TContext context)
        {
            // Local context threaded through the children by the lambda below.
            TContext ctx                  = context;
            // Each assignment replaces ctx with the child's result, so the children's results
            // accumulate in sequence.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The order of the child walk is set by SqlLayerVisitors.VisitDropIndex.
            SqlLayerVisitors.VisitDropIndex(value, visitAction);
            // The input context is returned if no child was visited.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an drop index statement (and its contents)
        /// </summary>
        /// <param name="value">drop index</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnDropIndexVisited(SqlDropIndex value, TContext context)
        {
            // This receives the context produced by the child walk.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a drop table statement
        /// </summary>
        /// <param name="value">drop table statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the drop table statement</param>
        /// <returns></returns>
        protected virtual TContext OnDropTableVisiting(SqlDropTable value, TContext context, out bool continueVisiting)
        {
            // A drop table statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the drop table statement
        /// </summary>
        /// <param name="value">drop table statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitDropTable(SqlDropTable value, TContext context)
        {
            // Context shared with the lambda. It is updated once per visited child.
            TContext ctx                  = context;
            // A child that returns a new context replaces the one the remaining siblings will
            // receive.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order comes from SqlLayerVisitors.VisitDropTable.
            SqlLayerVisitors.VisitDropTable(value, visitAction);
            // This is the context after the final child.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an drop table statement (and its contents)
        /// </summary>
        /// <param name="value">drop table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnDropTableVisited(SqlDropTable value, TContext context)
        {
            // This runs only when OnDropTableVisiting allowed descent.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a join-on statement
        /// </summary>
        /// <param name="value">join-on statement</param>
        /// <param name="context">contenxt</param>
        /// <param name="continueVisiting">should the visitor continue looking into the contents of the join-on statement</param>
        /// <returns></returns>
        protected virtual TContext OnJoinVisiting(SqlJoin value, TContext context, out bool continueVisiting)
        {
            // A join goes straight to the code hook and skips the operand, expression and query
            // levels. Overrides at those levels never see joins.
            return OnCodeVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the join-on statement
        /// </summary>
        /// <param name="value">join-on stataement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitJoin(SqlJoin value, TContext context)
        {
            // Context threaded through the join's children in the order SqlLayerVisitors reports
            // them.
            TContext ctx                  = context;
            // The reassignment passes each child's result on to the next child.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // Which parts of the join are visited, and in which order, is defined by
            // SqlLayerVisitors.VisitJoin.
            SqlLayerVisitors.VisitJoin(value, visitAction);
            // This is the context after the join's last child.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an join-on statement (and its contents)
        /// </summary>
        /// <param name="value">join-on</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnJoinVisited(SqlJoin value, TContext context)
        {
            // This pairs with OnJoinVisiting at the code level, with no intermediate levels.
            return OnCodeVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an insert statement
        /// </summary>
        /// <param name="value">insert statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the insert statement</param>
        /// <returns></returns>
        protected virtual TContext OnInsertVisiting(SqlInsert value, TContext context, out bool continueVisiting)
        {
            // An insert statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the insert statement
        /// </summary>
        /// <param name="value">insert statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitInsert(SqlInsert value, TContext context)
        {
            // One context is shared by both callbacks below, so child nodes and row lists update
            // the same running value in whatever interleaving SqlLayerVisitors uses.
            TContext ctx                    = context;
            // Handles the children that are ISqlLayerVisitable, by dispatching them through
            // AcceptVisitor.
            Action<ISqlLayerVisitable>   visitAction    = item => ctx = item.AcceptVisitor(this, ctx);
            // Row value lists are not dispatched through AcceptVisitor. They go through
            // VisitInsertingRowValue so the OnInsertingRowVisiting, VisitInsertingRow and
            // OnInsertingRowVisited cycle runs once for each row.
            Action<IReadOnlyList<ISqlExpression>> visitValueList = item => ctx = VisitInsertingRowValue(item, ctx);

            // SqlLayerVisitors decides when each callback fires and in which order.
            SqlLayerVisitors.VisitInsert(value, visitAction, visitValueList);
            // This is the context after every child and every row has been visited.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an insert statement (and its contents)
        /// </summary>
        /// <param name="value">insert </param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnInsertVisited(SqlInsert value, TContext context)
        {
            // This receives the context after all rows and children.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an inserting row of an insert statement
        /// </summary>
        /// <param name="value">inserting row</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the inserting values?</param>
        /// <returns></returns>
        protected virtual TContext OnInsertingRowVisiting(IReadOnlyList<ISqlExpression> value, TContext context,
                                                          out bool continueVisiting)
        {
            // This does not delegate to OnCodeVisiting, because a row is a list and not an
            // ISqlCode. Overrides of the generic hooks never see inserting rows.
            continueVisiting = true;
            // The context is passed on unchanged by default.
            return context;
        }

        /// <summary>
        ///     Visits the contents of the inserting row of an insert statement
        /// </summary>
        /// <param name="value">inserting row</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitInsertingRow(IReadOnlyList<ISqlExpression> value, TContext context)
        {
            // Context threaded through the row's expressions in list order, as reported by
            // SqlLayerVisitors.
            TContext ctx                  = context;
            // Each expression in the row reenters the visitor and runs its own full hook cycle.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // An empty row visits nothing and returns the input context.
            SqlLayerVisitors.VisitInsertingRow(value, visitAction);
            // This is the context after the row's last expression.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an inserting row
        /// </summary>
        /// <param name="value">inserting row</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        /// <remarks>Also this does not track the index</remarks>
        protected virtual TContext OnInsertingRowVisited(IReadOnlyList<ISqlExpression> value, TContext context)
        {
            // Like the other row hooks, this does not climb to OnCodeVisited. It runs only if
            // OnInsertingRowVisiting left continueVisiting true.
            return context;
        }

        /// <summary>
        ///     Called when visiting an order-by statement
        /// </summary>
        /// <param name="value">order-by statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the order-by statement</param>
        /// <returns></returns>
        protected virtual TContext OnOrderByVisiting(SqlOrderBy value, TContext context, out bool continueVisiting)
        {
            // An order-by goes directly to the code hook and is not seen by expression- or
            // query-level overrides.
            return OnCodeVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the order-by statement
        /// </summary>
        /// <param name="value">order-by</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitOrderBy(SqlOrderBy value, TContext context)
        {
            // Context threaded through the order-by's children in sequence.
            TContext ctx                  = context;
            // The reassignment carries each child's result forward.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order comes from SqlLayerVisitors.VisitOrderBy.
            SqlLayerVisitors.VisitOrderBy(value, visitAction);
            // This is the context after the last child.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an order-by statement (and its contents)
        /// </summary>
        /// <param name="value">order-by</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOrderByVisited(SqlOrderBy value, TContext context)
        {
            // This pairs with OnOrderByVisiting at the code level.
            return OnCodeVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a rename column statement
        /// </summary>
        /// <param name="value">rnae column statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the rename column statement</param>
        /// <returns></returns>
        protected virtual TContext OnRenameColumnVisiting(SqlRenameColumn value, TContext context,
                                                          out bool continueVisiting)
        {
            // A rename column statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the rename column statement
        /// </summary>
        /// <param name="value">rename column statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitRenameColumn(SqlRenameColumn value, TContext context)
        {
            // Context threaded through the children by the lambda.
            TContext ctx                  = context;
            // Each child receives the context returned by the previous one.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is defined by SqlLayerVisitors.VisitRenameColumn.
            SqlLayerVisitors.VisitRenameColumn(value, visitAction);
            // This is the context after the final child.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting a rename column statement (and its contents)
        /// </summary>
        /// <param name="value">rename column</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnRenameColumnVisited(SqlRenameColumn value, TContext context)
        {
            // This runs only when descent was allowed.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a rename index statement
        /// </summary>
        /// <param name="value">rename index statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the rename index statement</param>
        /// <returns></returns>
        protected virtual TContext OnRenameIndexVisiting(SqlRenameIndex value, TContext context, out bool continueVisiting)
        {
            // A rename index statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the rename index statement
        /// </summary>
        /// <param name="value">rename index statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitRenameIndex(SqlRenameIndex value, TContext context)
        {
            // Context threaded through the children by the lambda.
            TContext ctx                  = context;
            // Each child's result replaces ctx before the next child runs.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is defined by SqlLayerVisitors.VisitRenameIndex.
            SqlLayerVisitors.VisitRenameIndex(value, visitAction);
            // This is the accumulated context.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an rename index statement (and its contents)
        /// </summary>
        /// <param name="value">rename index</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnRenameIndexVisited(SqlRenameIndex value, TContext context)
        {
            // This receives the post-walk context.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a rename table statement
        /// </summary>
        /// <param name="value">rename table statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the rename table statement</param>
        /// <returns></returns>
        protected virtual TContext OnRenameTableVisiting(SqlRenameTable value, TContext context, out bool continueVisiting)
        {
            // A rename table statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the rename table statement
        /// </summary>
        /// <param name="value">rename table statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitRenameTable(SqlRenameTable value, TContext context)
        {
            // Context threaded through the children by the lambda.
            TContext ctx                  = context;
            // The reassignment chains the children's results.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is defined by SqlLayerVisitors.VisitRenameTable.
            SqlLayerVisitors.VisitRenameTable(value, visitAction);
            // This is the accumulated context.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an rename table statement (and its contents)
        /// </summary>
        /// <param name="value">rename table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnRenameTableVisited(SqlRenameTable value, TContext context)
        {
            // This receives the post-walk context.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a select statement
        /// </summary>
        /// <param name="value">select statement </param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the select statement</param>
        /// <returns></returns>
        protected virtual TContext OnSelectVisiting(SqlSelect value, TContext context, out bool continueVisiting)
        {
            // A select enters the query-level hook chain, so OnQueryVisiting overrides also see
            // nested selects.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the select statement
        /// </summary>
        /// <param name="value">select statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitSelect(SqlSelect value, TContext context)
        {
            // Context threaded through the select's children. Nested subqueries receive the
            // context as it stands when their turn comes.
            TContext ctx                  = context;
            // Each child's AcceptVisitor result becomes the input for the next child.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is set by SqlLayerVisitors.VisitSelect.
            SqlLayerVisitors.VisitSelect(value, visitAction);
            // This is the context after the last child of the select.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting a select statement (and its contents)
        /// </summary>
        /// <param name="value">select statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnSelectVisited(SqlSelect value, TContext context)
        {
            // This receives the context after the whole select subtree.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a sql case
        /// </summary>
        /// <param name="value">sql case</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the sql case?</param>
        /// <returns></returns>
        protected virtual TContext OnCaseVisiting(SqlCase value, TContext context, out bool continueVisiting)
        {
            // A case enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the sql case
        /// </summary>
        /// <param name="value">sql case</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitCase(SqlCase value, TContext context)
        {
            // One context is shared by the two callbacks, so plain children and WHEN pairs update
            // the same running value.
            TContext ctx                   = context;
            // Handles the case's ISqlLayerVisitable children through AcceptVisitor.
            Action<ISqlLayerVisitable>   visitAction    = item => ctx = item.AcceptVisitor(this, ctx);
            // Each WHEN/THEN pair is a KeyValuePair, not an ISqlCode, so it goes through
            // VisitWhenValue to run the When hooks once per pair.
            Action<KeyValuePair<ISqlExpression, ISqlExpression>> visitKeyValue = item => ctx = VisitWhenValue(item, ctx);
            // SqlLayerVisitors decides the order of the plain children and the pairs.
            SqlLayerVisitors.VisitCase(value, visitAction, visitKeyValue);
            // This is the context after all parts of the case.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an sql case (and its contents)
        /// </summary>
        /// <param name="value">sql case</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnCaseVisited(SqlCase value, TContext context)
        {
            // This receives the context after every WHEN pair and child.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a when expression
        /// </summary>
        /// <param name="value">when expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor coninue looking at the contents of the when expression?</param>
        /// <returns></returns>
        /// <remarks>Also this does not track the when expression index</remarks>
        protected virtual TContext OnWhenVisiting(KeyValuePair<ISqlExpression, ISqlExpression> value, TContext context,
                                                  out bool continueVisiting)
        {
            // This does not climb to OnCodeVisiting. A WHEN pair is a KeyValuePair, so the generic
            // hooks never see it.
            continueVisiting = true;
            // The context is passed on unchanged by default.
            return context;
        }

        /// <summary>
        ///     Visits the contents of a when expression
        /// </summary>
        /// <param name="value">when expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        /// <remarks>Also this does not track the when expression index</remarks>
        protected virtual TContext VisitWhen(KeyValuePair<ISqlExpression, ISqlExpression> value, TContext context)
        {
            // Context threaded through the two expressions of the pair.
            TContext ctx = context;
            // The reassignment passes the first expression's result to the second.
            Action<ISqlLayerVisitable> visitAction
                = item => ctx = item.AcceptVisitor(this, ctx);
            // Which side of the pair is visited first is decided by SqlLayerVisitors.VisitWhen.
            SqlLayerVisitors.VisitWhen(value, visitAction);
            // This is the context after both sides.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting a when expression (and its contents)
        /// </summary>
        /// <param name="value">when expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Also this does not track the when expression index</remarks>
        protected virtual TContext OnWhenVisited(KeyValuePair<ISqlExpression, ISqlExpression> value, TContext context)
        {
            // This does not climb to OnCodeVisited. It runs only if OnWhenVisiting allowed
            // descent.
            return context;
        }

        /// <summary>
        ///     Called when visiting a sql column
        /// </summary>
        /// <param name="value">sql column</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the sql column?</param>
        /// <returns></returns>
        protected virtual TContext OnColumnVisiting(SqlColumn value, TContext context, out bool continueVisiting)
        {
            // A column enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the sql column
        /// </summary>
        /// <param name="value">sql column</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitColumn(SqlColumn value, TContext context)
        {
            // Context threaded through the column's children.
            TContext ctx                  = context;
            // Each child's result feeds the next child.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The children are defined by SqlLayerVisitors.VisitColumn.
            SqlLayerVisitors.VisitColumn(value, visitAction);
            // This is the context after the column's children.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an sql column (and its contents)
        /// </summary>
        /// <param name="value">sql column</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnColumnVisited(SqlColumn value, TContext context)
        {
            // This receives the post-walk context.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a constan value
        /// </summary>
        /// <param name="value">constant value</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the constant value?</param>
        /// <returns></returns>
        protected virtual TContext OnConstantVisiting(SqlConstant value, TContext context, out bool continueVisiting)
        {
            // A constant enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of a constant value
        /// </summary>
        /// <param name="value">constant value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitConstant(SqlConstant value, TContext context)
        {
            // A constant has no child walk, so the Visited hook receives the Visiting hook's
            // context.
            return context;
        }

        /// <summary>
        ///     Called after visiting a constant value (and its contents)
        /// </summary>
        /// <param name="value">constant value</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnConstantVisited(SqlConstant value, TContext context)
        {
            // With the default VisitConstant, this receives the same context OnConstantVisiting
            // returned.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a direct expression
        /// </summary>
        /// <param name="value">direct expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the direct expression?</param>
        /// <returns></returns>
        protected virtual TContext OnDirectExpressionVisiting(SqlDirectExpression value, TContext context,
                                                              out bool continueVisiting)
        {
            // A direct expression enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the direct expression
        /// </summary>
        /// <param name="value">direct expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitDirectExpression(SqlDirectExpression value, TContext context)
        {
            // No contents are walked by default, so any nested structure inside a direct
            // expression is not visited.
            return context;
        }

        /// <summary>
        ///     Called after visiting an direct expression (and its contents)
        /// </summary>
        /// <param name="value">direct expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnDirectExpressionVisited(SqlDirectExpression value, TContext context)
        {
            // This receives the Visiting hook's context unless VisitDirectExpression is
            // overridden.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an exists condition
        /// </summary>
        /// <param name="value">exists condition</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the exists condition?</param>
        /// <returns></returns>
        protected virtual TContext OnExistsVisiting(SqlExists value, TContext context, out bool continueVisiting)
        {
            // An exists condition enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the exists condition
        /// </summary>
        /// <param name="value">exists condition</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitExists(SqlExists value, TContext context)
        {
            // Context threaded through the exists condition's children, including any subquery.
            TContext ctx                  = context;
            // The reassignment chains the children's results.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The children are defined by SqlLayerVisitors.VisitExists.
            SqlLayerVisitors.VisitExists(value, visitAction);
            // This is the context after the children.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an exists condition (and its contents)
        /// </summary>
        /// <param name="value">exists condition</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnExistsVisited(SqlExists value, TContext context)
        {
            // This receives the post-walk context.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a list expression
        /// </summary>
        /// <param name="value">list expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the list expression?</param>
        /// <returns></returns>
        protected virtual TContext OnListVisiting(SqlList value, TContext context, out bool continueVisiting)
        {
            // A list enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the lsit expression
        /// </summary>
        /// <param name="value">list expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitList(SqlList value, TContext context)
        {
            // Context threaded through the list items in the order SqlLayerVisitors reports them.
            TContext ctx                  = context;
            // Each item receives the previous item's result.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // An empty list visits nothing and returns the input context.
            SqlLayerVisitors.VisitList(value, visitAction);
            // This is the context after the last item.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an list expression (and its contents)
        /// </summary>
        /// <param name="value">list expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnListVisited(SqlList value, TContext context)
        {
            // This receives the post-walk context.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a mathematical expression
        /// </summary>
        /// <param name="value">mathematical expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the mathematical expression?</param>
        /// <returns></returns>
        protected virtual TContext OnMathExpressionVisiting(SqlMathExpression value, TContext context,
                                                            out bool continueVisiting)
        {
            // A mathematical expression enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the mathematical expression
        /// </summary>
        /// <param name="value">mathematical expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitMathExpression(SqlMathExpression value, TContext context)
        {
            // Context threaded through the expression's operands.
            TContext ctx                  = context;
            // Each operand's result feeds the next operand.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // Operands and operators are walked in the order given by
            // SqlLayerVisitors.VisitMathExpression.
            SqlLayerVisitors.VisitMathExpression(value, visitAction);
            // This is the context after the last operand.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an mathematical expression (and its contents)
        /// </summary>
        /// <param name="value">mathematical expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnMathExpressionVisited(SqlMathExpression value, TContext context)
        {
            // This receives the post-walk context.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a function
        /// </summary>
        /// <param name="value">function</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the function?</param>
        /// <returns></returns>
        protected virtual TContext OnFunctionVisiting(SqlFunction value, TContext context, out bool continueVisiting)
        {
            // A function climbs through the query level, not directly to the expression level.
            // OnQueryVisiting overrides therefore see every function node too.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the function
        /// </summary>
        /// <param name="value">function</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitFunction(SqlFunction value, TContext context)
        {
            // Context threaded through the function's children.
            TContext ctx                  = context;
            // Each argument's result feeds the next argument.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The argument order is defined by SqlLayerVisitors.VisitFunction.
            SqlLayerVisitors.VisitFunction(value, visitAction);
            // This is the context after the last argument.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an function (and its contents)
        /// </summary>
        /// <param name="value">function</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnFunctionVisited(SqlFunction value, TContext context)
        {
            // This pairs with OnFunctionVisiting at the query level.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a reference
        /// </summary>
        /// <param name="value">reference</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the reference?</param>
        /// <returns></returns>
        protected virtual TContext OnReferenceVisiting(SqlReference value, TContext context, out bool continueVisiting)
        {
            // A reference enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the reference
        /// </summary>
        /// <param name="value">reference</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitReference(SqlReference value, TContext context)
        {
            // Context threaded through the reference's children.
            TContext ctx                  = context;
            // The reassignment chains the children's results.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The children are defined by SqlLayerVisitors.VisitReference.
            SqlLayerVisitors.VisitReference(value, visitAction);
            // This is the context after the children.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an reference (and its contents)
        /// </summary>
        /// <param name="value">reference</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnReferenceVisited(SqlReference value, TContext context)
        {
            // This receives the post-walk context.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an operator
        /// </summary>
        /// <param name="value">operator</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the operator?</param>
        /// <returns></returns>
        protected virtual TContext OnOperatorVisiting(SqlOperator value, TContext context, out bool continueVisiting)
        {
            // An operator climbs to the operand level, not the expression level, so
            // OnExpressionVisiting overrides never see operators.
            return OnOperandVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the operator
        /// </summary>
        /// <param name="value">operator</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitOperator(SqlOperator value, TContext context)
        {
            // An operator has no child walk.
            return context;
        }

        /// <summary>
        ///     Called after visiting an operator (and its contents)
        /// </summary>
        /// <param name="value">operator</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOperatorVisited(SqlOperator value, TContext context)
        {
            // This pairs with OnOperatorVisiting at the operand level.
            return OnOperandVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a parameter expression
        /// </summary>
        /// <param name="value">parameter expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the parameter expression?</param>
        /// <returns></returns>
        protected virtual TContext OnParameterVisiting(SqlParam value, TContext context, out bool continueVisiting)
        {
            // A parameter enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the parameter expression
        /// </summary>
        /// <param name="value">parameter expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitParameter(SqlParam value, TContext context)
        {
            // A parameter has no child walk.
            return context;
        }

        /// <summary>
        ///     Called after visitng a parameter expression (and its contents)
        /// </summary>
        /// <param name="value">parameter expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnParameterVisited(SqlParam value, TContext context)
        {
            // This receives the Visiting hook's context unless VisitParameter is overridden.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a table
        /// </summary>
        /// <param name="value">table</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue vistign the contents of the table?</param>
        /// <returns></returns>
        protected virtual TContext OnTableVisiting(SqlTable value, TContext context, out bool continueVisiting)
        {
            // A table goes straight to the code hook and skips the operand, expression and query
            // levels.
            return OnCodeVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the conents of the table.
        /// </summary>
        /// <param name="value">table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitTable(SqlTable value, TContext context)
        {
            // A table has no child walk by default.
            return context;
        }

        /// <summary>
        ///     Called after visiting a table (and its contents)
        /// </summary>
        /// <param name="value">table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnTableVisited(SqlTable value, TContext context)
        {
            // This pairs with OnTableVisiting at the code level.
            return OnCodeVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a query batch
        /// </summary>
        /// <param name="value">query batch</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking into the contents of the query batch?</param>
        /// <returns></returns>
        protected virtual TContext OnQueryBatchVisiting(SqlQueryBatch value, TContext context, out bool continueVisiting)
        {
            // A batch is itself treated as a query, so OnQueryVisiting fires for the batch and
            // again for each statement inside it.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the query batch
        /// </summary>
        /// <param name="value">query batch</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitQueryBatch(SqlQueryBatch value, TContext context)
        {
            // Context threaded through the batch's statements. Later statements receive what
            // earlier ones produced.
            TContext ctx                  = context;
            // Each statement's result feeds the next statement.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The statement order is defined by SqlLayerVisitors.VisitQueryBatch.
            SqlLayerVisitors.VisitQueryBatch(value, visitAction);
            // This is the context after the last statement, or the input context for an empty
            // batch.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting a query batch (and its contents)
        /// </summary>
        /// <param name="value">query batch</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnQueryBatchVisited(SqlQueryBatch value, TContext context)
        {
            // This receives the context after every statement in the batch.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a truncate table statement
        /// </summary>
        /// <param name="value">truncate table statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the truncate table statement</param>
        /// <returns></returns>
        protected virtual TContext OnTruncateTableVisiting(SqlTruncateTable value, TContext context,
                                                           out bool continueVisiting)
        {
            // A truncate table statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the truncate table statement
        /// </summary>
        /// <param name="value">truncate table statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitTruncateTable(SqlTruncateTable value, TContext context)
        {
            // Context threaded through the children by the lambda.
            TContext ctx                  = context;
            // The reassignment chains the children's results.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The children are defined by SqlLayerVisitors.VisitTruncateTable.
            SqlLayerVisitors.VisitTruncateTable(value, visitAction);
            // This is the accumulated context.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an truncte table statement (and its contents)
        /// </summary>
        /// <param name="value">truncte table</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnTruncateTableVisited(SqlTruncateTable value, TContext context)
        {
            // This receives the post-walk context.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a union
        /// </summary>
        /// <param name="value">union</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the union?</param>
        /// <returns></returns>
        protected virtual TContext OnUnionVisiting(SqlUnion value, TContext context, out bool continueVisiting)
        {
            // A union enters the query-level hook chain, as do the selects it combines, so
            // query-level overrides fire for both.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the union
        /// </summary>
        /// <param name="value">union</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitUnion(SqlUnion value, TContext context)
        {
            // Context threaded through the union's parts in order.
            TContext ctx                  = context;
            // Each part's result feeds the next part.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The part order is defined by SqlLayerVisitors.VisitUnion.
            SqlLayerVisitors.VisitUnion(value, visitAction);
            // This is the context after the last part.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an union (and its contents)
        /// </summary>
        /// <param name="value">union</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnUnionVisited(SqlUnion value, TContext context)
        {
            // This receives the post-walk context.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an update statement
        /// </summary>
        /// <param name="value">update statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the update statement</param>
        /// <returns></returns>
        protected virtual TContext OnUpdateVisiting(SqlUpdate value, TContext context, out bool continueVisiting)
        {
            // An update statement enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the update statement
        /// </summary>
        /// <param name="value">update statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitUpdate(SqlUpdate value, TContext context)
        {
            // One context is shared by both callbacks, so children and SET pairs update the same
            // running value.
            TContext ctx                    = context;
            // Handles the update's ISqlLayerVisitable children through AcceptVisitor.
            Action<ISqlLayerVisitable>   visitAction    = item => ctx = item.AcceptVisitor(this, ctx);
            // Each SET pair is a KeyValuePair of column and value, so it goes through
            // VisitSetValue to run the Set hooks once per pair.
            Action<KeyValuePair<SqlColumn, ISqlExpression>> visitKeyValue = item => ctx = VisitSetValue(item, ctx);
            // SqlLayerVisitors decides the order of the children and the SET pairs.
            SqlLayerVisitors.VisitUpdate(value, visitAction, visitKeyValue);
            // This is the context after all children and pairs.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an update statement (and its contents)
        /// </summary>
        /// <param name="value">update</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnUpdateVisited(SqlUpdate value, TContext context)
        {
            // This receives the context after the whole update subtree.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a set statemnet of an update statement
        /// </summary>
        /// <param name="value">set statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the set statement?</param>
        /// <returns></returns>
        /// <remarks>This also does not track the index of the set statement</remarks>
        protected virtual TContext OnSetVisiting(KeyValuePair<SqlColumn, ISqlExpression> value, TContext context,
                                                 out bool continueVisiting)
        {
            // This does not climb to OnCodeVisiting. A SET pair is a KeyValuePair, so the generic
            // hooks never see the pair itself.
            continueVisiting = true;
            // The context is passed on unchanged by default.
            return context;
        }

        /// <summary>
        ///     Visits the contents of the set statement
        /// </summary>
        /// <param name="value">set</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        /// <remarks>This does not track the index</remarks>
        protected virtual TContext VisitSet(KeyValuePair<SqlColumn, ISqlExpression> value, TContext context)
        {
            // Context threaded through the column and the value of the pair.
            TContext ctx                  = context;
            // The reassignment passes the first side's result to the second.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The side order is decided by SqlLayerVisitors.VisitSet.
            SqlLayerVisitors.VisitSet(value, visitAction);
            // This is the context after both sides.
            return ctx;
        }

        /// <summary>
        ///     Called after visiting an set  (and its contents)
        /// </summary>
        /// <param name="value">set</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>This also does not track the index of the set statement</remarks>
        protected virtual TContext OnSetVisited(KeyValuePair<SqlColumn, ISqlExpression> value, TContext context)
        {
            // This does not climb to OnCodeVisited. It runs only when OnSetVisiting allowed
            // descent.
            return context;
        }

        /// <summary>
        ///     Called when visiting a direct query expression
        /// </summary>
        /// <param name="value">direct query expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the direct query expression?</param>
        /// <returns></returns>
        protected virtual TContext OnDirectQueryVisiting(SqlDirectQuery value, TContext context,
                                                         out bool continueVisiting)
        {
            // A direct query enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the direct query expression
        /// </summary>
        /// <param name="value">direct query expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitDirectQuery(SqlDirectQuery value, TContext context)
        {
            // No contents are walked by default, so nothing inside a direct query is visited.
            return context;
        }

        /// <summary>
        ///     Called after visiting an direct query expression (and its contents)
        /// </summary>
        /// <param name="value">direct query expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnDirectQueryVisited(SqlDirectQuery value, TContext context)
        {
            // This pairs with OnDirectQueryVisiting at the query level.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a variable
        /// </summary>
        /// <param name="value">variable</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue visiting the contents of the variable?</param>
        /// <returns></returns>
        protected virtual TContext OnVariableVisiting(SqlVariable value, TContext context, out bool continueVisiting)
        {
            // A variable enters the hook chain as an expression.
            return OnExpressionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the variable
        /// </summary>
        /// <param name="value">variable</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitVariable(SqlVariable value, TContext context)
        {
            // A variable has no child walk.
            return context;
        }

        /// <summary>
        ///     Called after visiting an variable (and its contents)
        /// </summary>
        /// <param name="value">variable</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnVariableVisited(SqlVariable value, TContext context)
        {
            // This receives the Visiting hook's context unless VisitVariable is overridden.
            return OnExpressionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an olap cube
        /// </summary>
        /// <param name="value">olap cube</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the olap cube?</param>
        /// <returns></returns>
        protected virtual TContext OnOlapCubeVisiting(OlapCube value, TContext context, out bool continueVisiting)
        {
            // A cube goes straight to the code hook and skips the expression and query levels.
            return OnCodeVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of an olap cube
        /// </summary>
        /// <param name="value">olap cube</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitOlapCube(OlapCube value, TContext context)
        {
            // The cube's contents are not walked by default.
            return context;
        }

        /// <summary>
        ///     Called after visiting an olap cube (and its contents)
        /// </summary>
        /// <param name="value">olap cube</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOlapCubeVisited(OlapCube value, TContext context)
        {
            // This pairs with OnOlapCubeVisiting at the code level.
            return OnCodeVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an olap date dimension
        /// </summary>
        /// <param name="value">olap date dimension</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the olap date dimension?</param>
        /// <returns></returns>
        protected virtual TContext OnOlapDateDimensionVisiting(OlapDateDimension value, TContext context,
                                                               out bool continueVisiting)
        {
            // A date dimension routes through OnOlapDimensionVisiting, so the shared dimension
            // override applies to it.
            return OnOlapDimensionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of an olap date dimension
        /// </summary>
        /// <param name="value">olap date dimension</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitOlapDateDimension(OlapDateDimension value, TContext context)
        {
            // A date dimension has no child walk by default.
            return context;
        }

        /// <summary>
        ///     Called after visiting an olap date dimension (and its contents)
        /// </summary>
        /// <param name="value">olap date dimension</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOlapDateDimensionVisited(OlapDateDimension value, TContext context)
        {
            // This pairs with the Visiting hook through the dimension level.
            return OnOlapDimensionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an olap scope dimension
        /// </summary>
        /// <param name="value">olap scope dimension</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the olap scope dimension?</param>
        /// <returns></returns>
        protected virtual TContext OnOlapScopeDimensionVisiting(OlapScopeDimension value, TContext context,
                                                                out bool continueVisiting)
        {
            // A scope dimension routes through the shared dimension hook.
            return OnOlapDimensionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of an olap scope dimension
        /// </summary>
        /// <param name="value">olap scope dimension</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitOlapScopeDimension(OlapScopeDimension value, TContext context)
        {
            // A scope dimension has no child walk by default.
            return context;
        }

        /// <summary>
        ///     Called after visiting an olap scope dimension (and its contents)
        /// </summary>
        /// <param name="value">olap scope dimension</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOlapScopeDimensionVisited(OlapScopeDimension value, TContext context)
        {
            // This pairs with the Visiting hook through the dimension level.
            return OnOlapDimensionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an olap measure
        /// </summary>
        /// <param name="value">Olap measure</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the olap measure?</param>
        /// <returns></returns>
        protected virtual TContext OnOlapMeasureVisiting(OlapMeasure value, TContext context, out bool continueVisiting)
        {
            // A measure also routes through the dimension hook. Overrides of
            // OnOlapDimensionVisiting therefore see measures as well as dimensions.
            return OnOlapDimensionVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of an olap measure
        /// </summary>
        /// <param name="value">olap measure</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitOlapMeasure(OlapMeasure value, TContext context)
        {
            // A measure has no child walk by default.
            return context;
        }

        /// <summary>
        ///     Called after visiting an olap measure (and its contents)
        /// </summary>
        /// <param name="value">olap measure</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOlapMeasureVisited(OlapMeasure value, TContext context)
        {
            // This pairs with the Visiting hook through the dimension level.
            return OnOlapDimensionVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an olap filter
        /// </summary>
        /// <param name="value">olap filter</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the olap filter?</param>
        /// <returns></returns>
        protected virtual TContext OnOlapFilterVisiting(OlapFilter value, TContext context, out bool continueVisiting)
        {
            // A filter goes straight to the code hook and skips the expression and query levels.
            return OnCodeVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of an olap filter
        /// </summary>
        /// <param name="value">olap filter</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitOlapFilter(OlapFilter value, TContext context)
        {
            // A filter's contents are not walked by default.
            return context;
        }

        /// <summary>
        ///     Called after visiting an olap filter (and its contents)
        /// </summary>
        /// <param name="value">olap filter</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOlapFilterVisited(OlapFilter value, TContext context)
        {
            // This pairs with OnOlapFilterVisiting at the code level.
            return OnCodeVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting an olap select statement
        /// </summary>
        /// <param name="value">olap select statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking an the contents of the olap select statement</param>
        /// <returns></returns>
        protected virtual TContext OnOlapSelectVisiting(OlapSelect value, TContext context, out bool continueVisiting)
        {
            // An OLAP select enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }

        /// <summary>
        ///     Visits the contents of the olap select statement
        /// </summary>
        /// <param name="value">olap select statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Desceindants can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitOlapSelect(OlapSelect value, TContext context)
        {
            // Context threaded through the OLAP select's children such as cubes, dimensions,
            // measures and filters, in the order SqlLayerVisitors reports them.
            TContext ctx                  = context;
            // Each child's result feeds the next child.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is defined by SqlLayerVisitors.VisitOlapSelect.
            SqlLayerVisitors.VisitOlapSelect(value, visitAction);
            // This is the context after the last child.
            return ctx;
        }
        /// <summary>
        ///     Called after visiting an olap select statement (and its contents)
        /// </summary>
        /// <param name="value">olap select statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnOlapSelectVisited(OlapSelect value, TContext context)
        {
            // This receives the post-walk context.
            return OnQueryVisited(value, context);
        }

        /// <summary>
        ///     Called when visiting a sap Bw select statement
        /// </summary>
        /// <param name="value">sap bw select statement</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the sap bw select statment</param>
        /// <returns></returns>
        protected virtual TContext OnSapBwSelectVisiting(SapBwSelect value, TContext context, out bool continueVisiting)
        {
            // A SAP BW select enters the query-level hook chain.
            return OnQueryVisiting(value, context, out continueVisiting);
        }
        /// <summary>
        ///     Visits the contents of the sap bw select statement
        /// </summary>
        /// <param name="value">sap bw select statment</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        /// <remarks>Descendents can override this (Optionally with no call to base) to add visiting contents on a specific order</remarks>
        protected virtual TContext VisitSapBwSelect(SapBwSelect value, TContext context)
        {
            // Context threaded through the SAP BW select's children.
            TContext ctx                  = context;
            // Each child's result feeds the next child.
            Action<ISqlLayerVisitable> visitAction = item => ctx = item.AcceptVisitor(this, ctx);
            // The child order is defined by SqlLayerVisitors.VisitSapBwSelect.
            SqlLayerVisitors.VisitSapBwSelect(value, visitAction);
            // This is the context after the last child.
            return ctx;
        }
        /// <summary>
        ///     Called after visiting an sap bw select statement (and its contents)
        /// </summary>
        /// <param name="value">sap bw select statement</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnSapBwSelectVisited(SapBwSelect value, TContext context)
        {
            // This receives the post-walk context.
            return OnQueryVisited(value, context);
        }
        /// <summary>
        ///     Called when visiting a Custom Expression
        /// </summary>
        /// <param name="value">custom expression</param>
        /// <param name="context">context</param>
        /// <param name="continueVisiting">should the visitor continue looking at the contents of the custom expression</param>
        /// <returns></returns>
        protected virtual TContext OnCustomExpressionVisiting(ISqlCode value, TContext context, out bool continueVisiting)
        {
            // A custom expression is typed only as ISqlCode, so it goes straight to the code hook.
            return OnCodeVisiting(value, context, out continueVisiting);
        }
        /// <summary>
        ///     Visits the contents of the custom expression
        /// </summary>
        /// <param name="value">custom express</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext VisitCustomExpression(ISqlCode value, TContext context)
        {
            // The contents of a custom expression are not walked by default.
            return context;
        }
        /// <summary>
        ///     Called after visiting an custom expression (and its contents)
        /// </summary>
        /// <param name="value">custom expression</param>
        /// <param name="context">context</param>
        /// <returns></returns>
        protected virtual TContext OnCustomExpressionVisited(ISqlCode value, TContext context)
        {
            // This pairs with OnCustomExpressionVisiting at the code level.
            return OnCodeVisited(value, context);
        }
        /// <summary>
        /// Dispatcher reached from the node's AcceptVisitor. It runs the fixed before-hook, child
        /// walk, after-hook cycle. Every Visit...Value method below follows the same pattern.
        /// </summary>
        internal TContext VisitAlterTableValue(SqlAlterTable value, TContext context)
        {
            // The before-hook may replace the context and decides through shouldContinue whether
            // the rest of the cycle runs.
            TContext ctx = OnAlterTableVisiting(value, context, out bool shouldContinue);
            // When this is false, both the child walk and the after-hook are skipped. State pushed
            // in a Visiting override must not rely on the matching Visited override to pop it.
            if (shouldContinue)
            {
                // The child walk starts from the before-hook's context, not the caller's.
                TContext newCtx = VisitAlterTable(value, ctx);
                // The after-hook's result is what the parent's lambda stores as the next sibling's
                // context.
                return OnAlterTableVisited(value, newCtx);
            }

            // On a skipped descent, the before-hook's context is returned as the node's result.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an auto increment value. Its child walk is empty by default.
        /// </summary>
        internal TContext VisitAutoIncrementValueValue(SqlAutoIncrementValue value, TContext context)
        {
            // The before-hook decides whether the rest of the cycle runs.
            TContext ctx = OnAutoIncrementValueVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitAutoIncrementValue(value, ctx);
                // The after-hook's result becomes this node's result.
                return OnAutoIncrementValueVisited(value, newCtx);
            }

            // Only the before-hook ran.
            return ctx;
        }

        /// <summary>
        /// Same before, walk, after cycle for a create index statement.
        /// </summary>
        internal TContext VisitCreateIndexValue(SqlCreateIndex value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnCreateIndexVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The children see the before-hook's context.
                TContext newCtx = VisitCreateIndex(value, ctx);
                // This result flows back to the parent's walk.
                return OnCreateIndexVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a create table statement.
        /// </summary>
        internal TContext VisitCreateTableValue(SqlCreateTable value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnCreateTableVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitCreateTable(value, ctx);
                // This result flows back to the parent.
                return OnCreateTableVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a delete statement.
        /// </summary>
        internal TContext VisitDeleteValue(SqlDelete value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnDeleteVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitDelete(value, ctx);
                // This result flows back to the parent.
                return OnDeleteVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a drop index statement.
        /// </summary>
        internal TContext VisitDropIndexValue(SqlDropIndex value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnDropIndexVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitDropIndex(value, ctx);
                // This result flows back to the parent.
                return OnDropIndexVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a drop table statement.
        /// </summary>
        internal TContext VisitDropTableValue(SqlDropTable value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnDropTableVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitDropTable(value, ctx);
                // This result flows back to the parent.
                return OnDropTableVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a join.
        /// </summary>
        internal TContext VisitJoinValue(SqlJoin value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnJoinVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitJoin(value, ctx);
                // This result flows back to the parent.
                return OnJoinVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an insert. Its rows are dispatched separately through
        /// VisitInsertingRowValue.
        /// </summary>
        internal TContext VisitInsertValue(SqlInsert value, TContext context)
        {
            // The before-hook can stop the descent here, which also skips every row.
            TContext ctx = OnInsertVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk covers both children and rows, starting from the before-hook's context.
                TContext newCtx = VisitInsert(value, ctx);
                // This result flows back to the parent.
                return OnInsertVisited(value, newCtx);
            }

            // The descent was skipped, so no rows were visited and no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Called once per row from VisitInsert's row callback rather than from AcceptVisitor,
        /// because a row is a plain list.
        /// </summary>
        internal TContext VisitInsertingRowValue(IReadOnlyList<ISqlExpression> value, TContext context)
        {
            // Returning false here skips only this row. The insert's remaining rows are still
            // offered.
            TContext ctx = OnInsertingRowVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The row's expressions see the before-hook's context.
                TContext newCtx = VisitInsertingRow(value, ctx);
                // This result becomes the context for the insert's next row or child.
                return OnInsertingRowVisited(value, newCtx);
            }

            // The row was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an order-by.
        /// </summary>
        internal TContext VisitOrderByValue(SqlOrderBy value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOrderByVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOrderBy(value, ctx);
                // This result flows back to the parent.
                return OnOrderByVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a rename column statement.
        /// </summary>
        internal TContext VisitRenameColumnValue(SqlRenameColumn value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnRenameColumnVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitRenameColumn(value, ctx);
                // This result flows back to the parent.
                return OnRenameColumnVisited(value, newCtx);
            }


            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a rename index statement.
        /// </summary>
        internal TContext VisitRenameIndexValue(SqlRenameIndex value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnRenameIndexVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitRenameIndex(value, ctx);
                // This result flows back to the parent.
                return OnRenameIndexVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a rename table statement.
        /// </summary>
        internal TContext VisitRenameTableValue(SqlRenameTable value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnRenameTableVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitRenameTable(value, ctx);
                // This result flows back to the parent.
                return OnRenameTableVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a select.
        /// </summary>
        internal TContext VisitSelectValue(SqlSelect value, TContext context)
        {
            // Returning false here skips the whole select subtree, including any nested queries.
            TContext ctx = OnSelectVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitSelect(value, ctx);
                // This result flows back to the parent.
                return OnSelectVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a case. Its WHEN pairs are dispatched through VisitWhenValue.
        /// </summary>
        internal TContext VisitCaseValue(SqlCase value, TContext context)
        {
            // The before-hook can stop the descent here, which also skips every WHEN pair.
            TContext ctx = OnCaseVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitCase(value, ctx);
                // This result flows back to the parent.
                return OnCaseVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Called once per WHEN pair from VisitCase's callback, because a pair is a KeyValuePair
        /// and not a visitable node.
        /// </summary>
        internal TContext VisitWhenValue(KeyValuePair<ISqlExpression, ISqlExpression> value, TContext context)
        {
            // Returning false skips only this pair. Later pairs are still offered.
            TContext ctx = OnWhenVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // Both sides of the pair see the before-hook's context.
                TContext newCtx = VisitWhen(value, ctx);
                // This result becomes the context for the case's next part.
                return OnWhenVisited(value, newCtx);
            }

            // The pair was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a column.
        /// </summary>
        internal TContext VisitColumnValue(SqlColumn value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnColumnVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitColumn(value, ctx);
                // This result flows back to the parent.
                return OnColumnVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a constant. Its walk is empty by default.
        /// </summary>
        internal TContext VisitConstantValue(SqlConstant value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnConstantVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitConstant(value, ctx);
                // This result flows back to the parent.
                return OnConstantVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a direct expression.
        /// </summary>
        internal TContext VisitDirectExpressionValue(SqlDirectExpression value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnDirectExpressionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitDirectExpression(value, ctx);
                // This result flows back to the parent.
                return OnDirectExpressionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an exists condition.
        /// </summary>
        internal TContext VisitExistsValue(SqlExists value, TContext context)
        {
            // Returning false here also skips the condition's subquery.
            TContext ctx = OnExistsVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitExists(value, ctx);
                // This result flows back to the parent.
                return OnExistsVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a list.
        /// </summary>
        internal TContext VisitListValue(SqlList value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnListVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitList(value, ctx);
                // This result flows back to the parent.
                return OnListVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a mathematical expression.
        /// </summary>
        internal TContext VisitMathExpressionValue(SqlMathExpression value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnMathExpressionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitMathExpression(value, ctx);
                // This result flows back to the parent.
                return OnMathExpressionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a function.
        /// </summary>
        internal TContext VisitFunctionValue(SqlFunction value, TContext context)
        {
            // The before-hook can stop the descent here, which also skips the arguments.
            TContext ctx = OnFunctionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitFunction(value, ctx);
                // This result flows back to the parent.
                return OnFunctionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a reference.
        /// </summary>
        internal TContext VisitReferenceValue(SqlReference value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnReferenceVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitReference(value, ctx);
                // This result flows back to the parent.
                return OnReferenceVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an operator.
        /// </summary>
        internal TContext VisitOperatorValue(SqlOperator value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOperatorVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOperator(value, ctx);
                // This result flows back to the parent.
                return OnOperatorVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a parameter.
        /// </summary>
        internal TContext VisitParameterValue(SqlParam value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnParameterVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitParameter(value, ctx);
                // This result flows back to the parent.
                return OnParameterVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a table.
        /// </summary>
        internal TContext VisitTableValue(SqlTable value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnTableVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitTable(value, ctx);
                // This result flows back to the parent.
                return OnTableVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a query batch.
        /// </summary>
        internal TContext VisitQueryBatchValue(SqlQueryBatch value, TContext context)
        {
            // Returning false here skips every statement in the batch.
            TContext ctx = OnQueryBatchVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitQueryBatch(value, ctx);
                // This result flows back to the caller.
                return OnQueryBatchVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a truncate table statement.
        /// </summary>
        internal TContext VisitTruncateTableValue(SqlTruncateTable value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnTruncateTableVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitTruncateTable(value, ctx);
                // This result flows back to the parent.
                return OnTruncateTableVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a union.
        /// </summary>
        internal TContext VisitUnionValue(SqlUnion value, TContext context)
        {
            // The before-hook can stop the descent here, which skips every combined part.
            TContext ctx = OnUnionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitUnion(value, ctx);
                // This result flows back to the parent.
                return OnUnionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an update. Its SET pairs are dispatched through VisitSetValue.
        /// </summary>
        internal TContext VisitUpdateValue(SqlUpdate value, TContext context)
        {
            // The before-hook can stop the descent here, which also skips every SET pair.
            TContext ctx = OnUpdateVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitUpdate(value, ctx);
                // This result flows back to the parent.
                return OnUpdateVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Called once per SET pair from VisitUpdate's callback, because a pair is a KeyValuePair
        /// and not a visitable node.
        /// </summary>
        internal TContext VisitSetValue(KeyValuePair<SqlColumn, ISqlExpression> value, TContext context)
        {
            // Returning false skips only this pair.
            TContext ctx = OnSetVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The column and value see the before-hook's context.
                TContext newCtx = VisitSet(value, ctx);
                // This result becomes the context for the update's next part.
                return OnSetVisited(value, newCtx);
            }

            // The pair was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a direct query.
        /// </summary>
        internal TContext VisitDirectQueryValue(SqlDirectQuery value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnDirectQueryVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitDirectQuery(value, ctx);
                // This result flows back to the parent.
                return OnDirectQueryVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a variable.
        /// </summary>
        internal TContext VisitVariableValue(SqlVariable value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnVariableVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitVariable(value, ctx);
                // This result flows back to the parent.
                return OnVariableVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a cube.
        /// </summary>
        internal TContext VisitOlapCubeValue(OlapCube value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOlapCubeVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOlapCube(value, ctx);
                // This result flows back to the parent.
                return OnOlapCubeVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a date dimension.
        /// </summary>
        internal TContext VisitOlapDateDimensionValue(OlapDateDimension value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOlapDateDimensionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOlapDateDimension(value, ctx);
                // This result flows back to the parent.
                return OnOlapDateDimensionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a scope dimension.
        /// </summary>
        internal TContext VisitOlapScopeDimensionValue(OlapScopeDimension value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOlapScopeDimensionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOlapScopeDimension(value, ctx);
                // This result flows back to the parent.
                return OnOlapScopeDimensionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a measure.
        /// </summary>
        internal TContext VisitOlapMeasureValue(OlapMeasure value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOlapMeasureVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOlapMeasure(value, ctx);
                // This result flows back to the parent.
                return OnOlapMeasureVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a filter.
        /// </summary>
        internal TContext VisitOlapFilterValue(OlapFilter value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOlapFilterVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOlapFilter(value, ctx);
                // This result flows back to the parent.
                return OnOlapFilterVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for an OLAP select.
        /// </summary>
        internal TContext VisitOlapSelectValue(OlapSelect value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnOlapSelectVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitOlapSelect(value, ctx);
                // This result flows back to the parent.
                return OnOlapSelectVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        /// Same cycle for a SAP BW select.
        /// </summary>
        internal TContext VisitSapBwSelectValue(SapBwSelect value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnSapBwSelectVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitSapBwSelect(value, ctx);
                // This result flows back to the parent.
                return OnSapBwSelectVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }
        
        /// <summary>
        /// Unlike the other dispatchers, this one is public, so code outside this assembly can call
        /// it to run the custom expression hook cycle.
        /// </summary>
        public TContext VisitCustomExpressionValue(ISqlCode value, TContext context)
        {
            // The before-hook can stop the descent here.
            TContext ctx = OnCustomExpressionVisiting(value, context, out bool shouldContinue);
            if (shouldContinue)
            {
                // The walk starts from the before-hook's context.
                TContext newCtx = VisitCustomExpression(value, ctx);
                // This result flows back to the caller.
                return OnCustomExpressionVisited(value, newCtx);
            }

            // The descent was skipped, so no after-hook runs.
            return ctx;
        }

        /// <summary>
        ///     Visits a value.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="context">context</param>
        /// <returns>context</returns>
        public TContext Visit(ISqlCode value, TContext context)
        {
            // A null root is rejected up front, so no hook ever receives a null root node.
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // The cast throws InvalidCastException for an ISqlCode that does not also implement
            // ISqlLayerVisitable. The node's AcceptVisitor picks the matching Visit...Value
            // dispatcher, and its result is the final context.
            return ((ISqlLayerVisitable)value).AcceptVisitor(this, context);
        }
    }
}
