/*
 * Walks a tree of SQL and OLAP code objects with overridable hooks for each node kind. The public
 * Visit entry hands the root to that object's AcceptVisitor, and the node then re-enters the
 * visitor through one of the Visit…Value methods at the bottom of the class. Each of those methods
 * runs three steps in a fixed order: an On…Visiting hook that can veto the node, a Visit… body
 * that descends into children, and an On…Visited hook after the children are done. The hooks pass
 * the call on to the hook of a broader kind, so one override such as OnCodeVisiting or
 * OnExpressionVisiting reaches many node kinds at once. Child traversal is delegated to
 * SqlLayerVisitors, which receives callbacks that route each child back into this same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer {
    /// <summary>
    /// Abstract base for traversals. A subclass overrides only the hooks it needs, and the shared
    /// dispatch methods keep the Visiting, Visit and Visited order for it. The class holds no
    /// fields, so any state a traversal gathers lives in the subclass.
    /// </summary>
    public abstract class SqlLayerVisitor {
        /// <summary>
        /// Entry point for a traversal. The argument is cast to ISqlLayerVisitable, so an ISqlCode
        /// object that does not also implement that interface fails with InvalidCastException
        /// instead of being skipped.
        /// </summary>
        public void Visit(ISqlCode value) {
            // A null root is rejected at once with ArgumentNullException. Without this check the
            // cast would pass null through and the AcceptVisitor call would throw a less helpful
            // NullReferenceException.
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }
            ((ISqlLayerVisitable)value).AcceptVisitor(this);
        }

        /// <summary>
        /// Root of every hook chain that reaches it, and the default answer is to keep descending.
        /// DebuggerNonUserCode makes the debugger step over these pass-through hooks and the others
        /// that carry it.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnCodeVisiting(ISqlCode value, out Boolean continueVisiting) {
            // Returning true here is what makes a plain subclass visit the whole tree. An override
            // that sets false stops the descent for every node kind whose chain ends here, unless
            // an override lower in the chain ignores the base call.
            continueVisiting = true;
        }

        /// <summary>
        /// Post-order counterpart of OnCodeVisiting. It runs only for nodes whose Visiting chain
        /// returned true, after their children have been visited.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnCodeVisited(ISqlCode value) { }

        /// <summary>
        /// Operands sit between code and expressions. SqlOperator chains directly to this level, so
        /// an override here sees operators and every expression kind but not joins, tables or
        /// order-by clauses.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnOperandVisiting(ISqlOperand value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Mirrors OnOperandVisiting, so any node that passed the operand Visiting hook also
        /// reaches this level once its children are done.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnOperandVisited(ISqlOperand value) {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Expression level of the chain. Columns, constants, parameters, CASE, EXISTS, lists, math
        /// expressions, references, variables, auto-increment values, queries and OLAP dimensions
        /// all arrive here unless an override in between cuts the chain.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnExpressionVisiting(ISqlExpression value, out Boolean continueVisiting) {
            this.OnOperandVisiting(value, out continueVisiting);
        }

        [DebuggerNonUserCode()]
        protected virtual void OnExpressionVisited(ISqlExpression value) {
            this.OnOperandVisited(value);
        }

        /// <summary>
        /// Shared level for the three OLAP dimension kinds: date dimensions, scope dimensions and
        /// measures. It forwards to the expression hook, so a measure climbs OlapDimension,
        /// Expression, Operand and then Code.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnOlapDimensionVisiting(OlapDimension value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        [DebuggerNonUserCode()]
        protected virtual void OnOlapDimensionVisited(OlapDimension value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Every statement kind (SELECT, INSERT, UPDATE, DELETE, DDL, UNION, batches, direct
        /// queries, OLAP and SapBw selects, and also SqlFunction) funnels through this hook before
        /// reaching the expression hook.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnQueryVisiting(ISqlQuery value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Mirrors OnQueryVisiting. A SqlSelect that is fully visited climbs Select, Query,
        /// Expression, Operand and Code Visited, in that order.
        /// </summary>
        [DebuggerNonUserCode()]
        protected virtual void OnQueryVisited(ISqlQuery value) {
            this.OnExpressionVisited(value);
        }


        /// <summary>
        /// The hooks from here on have no DebuggerNonUserCode, so the debugger will stop inside
        /// them while stepping through a traversal.
        /// </summary>
        protected virtual void OnAlterTableVisiting(SqlAlterTable value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Child traversal is left to SqlLayerVisitors. The lambda re-enters this visitor through
        /// each child's AcceptVisitor, so nested nodes get their own Visiting, Visit and Visited
        /// calls. An override that does not call base skips every child of an ALTER TABLE.
        /// </summary>
        protected virtual void VisitAlterTable(SqlAlterTable value) {
            SqlLayerVisitors.VisitAlterTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnAlterTableVisited(SqlAlterTable value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// An auto-increment value is treated as an expression, not a query, so its veto goes
        /// through OnExpressionVisiting and skips the query level.
        /// </summary>
        protected virtual void OnAutoIncrementValueVisiting(SqlAutoIncrementValue value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node: the body is empty, so after the Visiting hook allows it the only remaining
        /// step is OnAutoIncrementValueVisited.
        /// </summary>
        protected virtual void VisitAutoIncrementValue(SqlAutoIncrementValue value) { }

        protected virtual void OnAutoIncrementValueVisited(SqlAutoIncrementValue value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// DDL statements such as CREATE INDEX are classed as queries, so a filter in
        /// OnQueryVisiting also vetoes them.
        /// </summary>
        protected virtual void OnCreateIndexVisiting(SqlCreateIndex value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Base call descends through SqlLayerVisitors. Which parts of the index are handed to the
        /// callback is decided there, not here.
        /// </summary>
        protected virtual void VisitCreateIndex(SqlCreateIndex value) {
            SqlLayerVisitors.VisitCreateIndex(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnCreateIndexVisited(SqlCreateIndex value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Same query-level chain as the other DDL statements.
        /// </summary>
        protected virtual void OnCreateTableVisiting(SqlCreateTable value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitCreateTable(SqlCreateTable value) {
            SqlLayerVisitors.VisitCreateTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnCreateTableVisited(SqlCreateTable value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// DELETE statements are vetoed or allowed through the query chain, like SELECT and UPDATE.
        /// </summary>
        protected virtual void OnDeleteVisiting(SqlDelete value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDelete(SqlDelete value) {
            SqlLayerVisitors.VisitDelete(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnDeleteVisited(SqlDelete value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// DROP INDEX joins the query chain as well.
        /// </summary>
        protected virtual void OnDropIndexVisiting(SqlDropIndex value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDropIndex(SqlDropIndex value) {
            SqlLayerVisitors.VisitDropIndex(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnDropIndexVisited(SqlDropIndex value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// DROP TABLE joins the query chain as well.
        /// </summary>
        protected virtual void OnDropTableVisiting(SqlDropTable value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDropTable(SqlDropTable value) {
            SqlLayerVisitors.VisitDropTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnDropTableVisited(SqlDropTable value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// A join is not an expression, so its hook goes straight to OnCodeVisiting. Overrides of
        /// the operand, expression or query hooks never see joins.
        /// </summary>
        protected virtual void OnJoinVisiting(SqlJoin value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Descends into the join's parts through the same re-entering callback used everywhere
        /// else in the class.
        /// </summary>
        protected virtual void VisitJoin(SqlJoin value) {
            SqlLayerVisitors.VisitJoin(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnJoinVisited(SqlJoin value) {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// INSERT joins the query chain.
        /// </summary>
        protected virtual void OnInsertVisiting(SqlInsert value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Two callbacks are passed. Ordinary children go through AcceptVisitor, while each
        /// inserted row, which is a plain list and not an ISqlCode, is routed to
        /// VisitInsertingRowValue so that rows get their own veto and Visited hooks.
        /// </summary>
        protected virtual void VisitInsert(SqlInsert value) {
            SqlLayerVisitors.VisitInsert(value, item => item.AcceptVisitor(this), item => this.VisitInsertingRowValue(item));
        }

        protected virtual void OnInsertVisited(SqlInsert value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Row hooks do not chain to OnCodeVisiting because a row list is not an ISqlCode. A
        /// subclass that filters through the code-level hook alone will still descend into every
        /// row.
        /// </summary>
        protected virtual void OnInsertingRowVisiting(IReadOnlyList<ISqlExpression> value, out Boolean continueVisiting) {
            continueVisiting = true;
        }

        /// <summary>
        /// Each expression in the row re-enters the visitor through AcceptVisitor, so its values
        /// get the normal hook chain for their own kind.
        /// </summary>
        protected virtual void VisitInsertingRow(IReadOnlyList<ISqlExpression> value) {
            SqlLayerVisitors.VisitInsertingRow(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Empty by default, and not linked to OnCodeVisited, for the same reason as the row
        /// Visiting hook.
        /// </summary>
        protected virtual void OnInsertingRowVisited(IReadOnlyList<ISqlExpression> value) { }

        /// <summary>
        /// ORDER BY clauses chain straight to the code level, like joins.
        /// </summary>
        protected virtual void OnOrderByVisiting(SqlOrderBy value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOrderBy(SqlOrderBy value) {
            SqlLayerVisitors.VisitOrderBy(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnOrderByVisited(SqlOrderBy value) {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Renames of columns, indexes and tables are all query-level nodes.
        /// </summary>
        protected virtual void OnRenameColumnVisiting(SqlRenameColumn value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitRenameColumn(SqlRenameColumn value) {
            SqlLayerVisitors.VisitRenameColumn(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnRenameColumnVisited(SqlRenameColumn value) {
            this.OnQueryVisited(value);
        }

        protected virtual void OnRenameIndexVisiting(SqlRenameIndex value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitRenameIndex(SqlRenameIndex value) {
            SqlLayerVisitors.VisitRenameIndex(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnRenameIndexVisited(SqlRenameIndex value) {
            this.OnQueryVisited(value);
        }

        protected virtual void OnRenameTableVisiting(SqlRenameTable value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitRenameTable(SqlRenameTable value) {
            SqlLayerVisitors.VisitRenameTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnRenameTableVisited(SqlRenameTable value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// SELECT joins the query chain. Returning false here skips the whole subtree of the
        /// select, including any nested subqueries under it.
        /// </summary>
        protected virtual void OnSelectVisiting(SqlSelect value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Descends into the select's clauses through SqlLayerVisitors, with each child re-entering
        /// this visitor.
        /// </summary>
        protected virtual void VisitSelect(SqlSelect value) {
            SqlLayerVisitors.VisitSelect(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnSelectVisited(SqlSelect value) {
            this.OnQueryVisited(value);
        }

        protected virtual void OnCaseVisiting(SqlCase value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Like the INSERT body, CASE passes a second callback: each WHEN pair (condition and
        /// result) goes to VisitWhenValue, while other parts go through AcceptVisitor.
        /// </summary>
        protected virtual void VisitCase(SqlCase value) {
            SqlLayerVisitors.VisitCase(value, item => item.AcceptVisitor(this), item => this.VisitWhenValue(item));
        }

        protected virtual void OnCaseVisited(SqlCase value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// A WHEN pair is a KeyValuePair, not an ISqlCode, so this hook stands alone and defaults
        /// to true without consulting OnCodeVisiting.
        /// </summary>
        protected virtual void OnWhenVisiting(KeyValuePair<ISqlExpression, ISqlExpression> value, out Boolean continueVisiting) {
            continueVisiting = true;
        }

        /// <summary>
        /// Both sides of the pair are ISqlExpression, so each one passed to the callback is
        /// dispatched by its own kind.
        /// </summary>
        protected virtual void VisitWhen(KeyValuePair<ISqlExpression, ISqlExpression> value) {
            SqlLayerVisitors.VisitWhen(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnWhenVisited(KeyValuePair<ISqlExpression, ISqlExpression> value) { }

        /// <summary>
        /// Columns are expressions, and their Visit body still descends, so a column with nested
        /// parts has them visited too.
        /// </summary>
        protected virtual void OnColumnVisiting(SqlColumn value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitColumn(SqlColumn value) {
            SqlLayerVisitors.VisitColumn(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnColumnVisited(SqlColumn value) {
            this.OnExpressionVisited(value);
        }

        protected virtual void OnConstantVisiting(SqlConstant value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node with nothing to descend into.
        /// </summary>
        protected virtual void VisitConstant(SqlConstant value) { }

        protected virtual void OnConstantVisited(SqlConstant value) {
            this.OnExpressionVisited(value);
        }

        protected virtual void OnDirectExpressionVisiting(SqlDirectExpression value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node. A direct expression's contents are not broken into child nodes, so only its
        /// own hooks fire.
        /// </summary>
        protected virtual void VisitDirectExpression(SqlDirectExpression value) { }

        protected virtual void OnDirectExpressionVisited(SqlDirectExpression value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// EXISTS is an expression. Its body passes children to the callback, so a subquery inside
        /// it is reached as a query node.
        /// </summary>
        protected virtual void OnExistsVisiting(SqlExists value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitExists(SqlExists value) {
            SqlLayerVisitors.VisitExists(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnExistsVisited(SqlExists value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// A list is an expression whose items are visited through the shared callback.
        /// </summary>
        protected virtual void OnListVisiting(SqlList value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitList(SqlList value) {
            SqlLayerVisitors.VisitList(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnListVisited(SqlList value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Math expressions are expressions whose operands are visited through the shared callback,
        /// and SqlOperator nodes arrive with their own hooks.
        /// </summary>
        protected virtual void OnMathExpressionVisiting(SqlMathExpression value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitMathExpression(SqlMathExpression value) {
            SqlLayerVisitors.VisitMathExpression(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnMathExpressionVisited(SqlMathExpression value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// A function goes through the query-level hook, not just the expression one. An override
        /// of OnQueryVisiting that filters statements will therefore see and possibly veto
        /// functions.
        /// </summary>
        protected virtual void OnFunctionVisiting(SqlFunction value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitFunction(SqlFunction value) {
            SqlLayerVisitors.VisitFunction(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnFunctionVisited(SqlFunction value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// References join the expression chain and still descend through SqlLayerVisitors.
        /// </summary>
        protected virtual void OnReferenceVisiting(SqlReference value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitReference(SqlReference value) {
            SqlLayerVisitors.VisitReference(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnReferenceVisited(SqlReference value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Operators stop at the operand level, below expressions. Overrides of
        /// OnExpressionVisiting never see them.
        /// </summary>
        protected virtual void OnOperatorVisiting(SqlOperator value, out Boolean continueVisiting) {
            this.OnOperandVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node: only the Visiting and Visited hooks run.
        /// </summary>
        protected virtual void VisitOperator(SqlOperator value) { }

        protected virtual void OnOperatorVisited(SqlOperator value) {
            this.OnOperandVisited(value);
        }

        protected virtual void OnParameterVisiting(SqlParam value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node: parameters have no children to visit here.
        /// </summary>
        protected virtual void VisitParameter(SqlParam value) { }

        protected virtual void OnParameterVisited(SqlParam value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Tables chain directly to the code level. Overrides of the expression or query hooks
        /// never see them.
        /// </summary>
        protected virtual void OnTableVisiting(SqlTable value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node, so a table's own parts are not visited.
        /// </summary>
        protected virtual void VisitTable(SqlTable value) { }

        protected virtual void OnTableVisited(SqlTable value) {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// A batch is itself a query, so vetoing the query level at the batch stops the descent
        /// into every statement it holds.
        /// </summary>
        protected virtual void OnQueryBatchVisiting(SqlQueryBatch value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Each statement of the batch re-enters this visitor and gets its own hook chain.
        /// </summary>
        protected virtual void VisitQueryBatch(SqlQueryBatch value) {
            SqlLayerVisitors.VisitQueryBatch(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnQueryBatchVisited(SqlQueryBatch value) {
            this.OnQueryVisited(value);
        }

        protected virtual void OnTruncateTableVisiting(SqlTruncateTable value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitTruncateTable(SqlTruncateTable value) {
            SqlLayerVisitors.VisitTruncateTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnTruncateTableVisited(SqlTruncateTable value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// UNION is a query whose member queries are visited through the shared callback.
        /// </summary>
        protected virtual void OnUnionVisiting(SqlUnion value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitUnion(SqlUnion value) {
            SqlLayerVisitors.VisitUnion(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnUnionVisited(SqlUnion value) {
            this.OnQueryVisited(value);
        }

        protected virtual void OnUpdateVisiting(SqlUpdate value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// UPDATE passes a second callback for its SET pairs, routing each pair to VisitSetValue,
        /// while other children go through AcceptVisitor.
        /// </summary>
        protected virtual void VisitUpdate(SqlUpdate value) {
            SqlLayerVisitors.VisitUpdate(value, item => item.AcceptVisitor(this), item => this.VisitSetValue(item));
        }

        protected virtual void OnUpdateVisited(SqlUpdate value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// SET pairs are KeyValuePairs, so this hook defaults to true and does not consult
        /// OnCodeVisiting.
        /// </summary>
        protected virtual void OnSetVisiting(KeyValuePair<SqlColumn, ISqlExpression> value, out Boolean continueVisiting) {
            continueVisiting = true;
        }

        /// <summary>
        /// The column and the assigned expression of the pair each re-enter the visitor with their
        /// own kind's hooks.
        /// </summary>
        protected virtual void VisitSet(KeyValuePair<SqlColumn, ISqlExpression> value) {
            SqlLayerVisitors.VisitSet(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Empty by default and not linked to the code-level Visited hook.
        /// </summary>
        protected virtual void OnSetVisited(KeyValuePair<SqlColumn, ISqlExpression> value) { }

        protected virtual void OnDirectQueryVisiting(SqlDirectQuery value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node: a direct query is a query for hook purposes, but nothing under it is visited.
        /// </summary>
        protected virtual void VisitDirectQuery(SqlDirectQuery value) { }

        protected virtual void OnDirectQueryVisited(SqlDirectQuery value) {
            this.OnQueryVisited(value);
        }


        protected virtual void OnVariableVisiting(SqlVariable value, out Boolean continueVisiting) {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node within the expression chain.
        /// </summary>
        protected virtual void VisitVariable(SqlVariable value) { }

        protected virtual void OnVariableVisited(SqlVariable value) {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// An OLAP cube is neither expression nor query, so it chains to the code level only.
        /// </summary>
        protected virtual void OnOlapCubeVisiting(OlapCube value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapCube(OlapCube value) { }

        protected virtual void OnOlapCubeVisited(OlapCube value) {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Date dimensions climb OlapDimension, Expression, Operand and then Code, so an override
        /// at any of those levels sees them.
        /// </summary>
        protected virtual void OnOlapDateDimensionVisiting(OlapDateDimension value, out Boolean continueVisiting) {
            this.OnOlapDimensionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Leaf node: none of the OLAP dimension, measure, cube or filter bodies descend.
        /// </summary>
        protected virtual void VisitOlapDateDimension(OlapDateDimension value) { }

        protected virtual void OnOlapDateDimensionVisited(OlapDateDimension value) {
            this.OnOlapDimensionVisited(value);
        }

        protected virtual void OnOlapScopeDimensionVisiting(OlapScopeDimension value, out Boolean continueVisiting) {
            this.OnOlapDimensionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapScopeDimension(OlapScopeDimension value) { }

        protected virtual void OnOlapScopeDimensionVisited(OlapScopeDimension value) {
            this.OnOlapDimensionVisited(value);
        }

        /// <summary>
        /// Measures share the dimension level of the chain, so an override of
        /// OnOlapDimensionVisiting also sees measures.
        /// </summary>
        protected virtual void OnOlapMeasureVisiting(OlapMeasure value, out Boolean continueVisiting) {
            this.OnOlapDimensionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapMeasure(OlapMeasure value) { }

        protected virtual void OnOlapMeasureVisited(OlapMeasure value) {
            this.OnOlapDimensionVisited(value);
        }

        /// <summary>
        /// OLAP filters chain to the code level only, like cubes.
        /// </summary>
        protected virtual void OnOlapFilterVisiting(OlapFilter value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapFilter(OlapFilter value) { }

        protected virtual void OnOlapFilterVisited(OlapFilter value) {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// An OLAP select is a query. Its children are reached through SqlLayerVisitors, and cubes,
        /// dimensions and filters among them get the hooks above.
        /// </summary>
        protected virtual void OnOlapSelectVisiting(OlapSelect value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapSelect(OlapSelect value) {
            SqlLayerVisitors.VisitOlapSelect(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnOlapSelectVisited(OlapSelect value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// SapBw selects are query-level nodes that also descend through SqlLayerVisitors.
        /// </summary>
        protected virtual void OnSapBwSelectVisiting(SapBwSelect value, out Boolean continueVisiting) {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitSapBwSelect(SapBwSelect value) {
            SqlLayerVisitors.VisitSapBwSelect(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnSapBwSelectVisited(SapBwSelect value) {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// The custom hooks take any ISqlCode. They serve nodes that enter through the public
        /// VisitCustomExpressionValue instead of a typed method.
        /// </summary>
        protected virtual void OnCustomExpressionVisiting(ISqlCode value, out Boolean continueVisiting) {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Empty by default, so a custom node's children are visited only if a subclass overrides
        /// this.
        /// </summary>
        protected virtual void VisitCustomExpression(ISqlCode value) { }

        protected virtual void OnCustomExpressionVisited(ISqlCode value) {
            this.OnCodeVisited(value);
        }



        /// <summary>
        /// Dispatch used when a node re-enters the visitor. Every Visit…Value method below has the
        /// same shape: the Visiting hook decides, then the body and the Visited hook run only if it
        /// said yes. A vetoed node therefore gets neither its children visited nor its Visited
        /// call.
        /// </summary>
        internal void VisitAlterTableValue(SqlAlterTable value) {
            // No initial value is needed because the out parameter must be assigned by every hook
            // override before it returns.
            Boolean continueVisiting;
            this.OnAlterTableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                // The body runs before the Visited hook, so Visited always sees a node whose
                // subtree has already been walked, which gives post-order behaviour.
                this.VisitAlterTable(value);
                this.OnAlterTableVisited(value);
            }
        }

        /// <summary>
        /// Same three-step dispatch for the auto-increment leaf. Its body is empty, so the only
        /// work is the two hooks.
        /// </summary>
        internal void VisitAutoIncrementValueValue(SqlAutoIncrementValue value) {
            Boolean continueVisiting;
            this.OnAutoIncrementValueVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitAutoIncrementValue(value);
                this.OnAutoIncrementValueVisited(value);
            }
        }

        internal void VisitCreateIndexValue(SqlCreateIndex value) {
            Boolean continueVisiting;
            this.OnCreateIndexVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitCreateIndex(value);
                this.OnCreateIndexVisited(value);
            }
        }

        internal void VisitCreateTableValue(SqlCreateTable value) {
            Boolean continueVisiting;
            this.OnCreateTableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitCreateTable(value);
                this.OnCreateTableVisited(value);
            }
        }

        internal void VisitDeleteValue(SqlDelete value) {
            Boolean continueVisiting;
            this.OnDeleteVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitDelete(value);
                this.OnDeleteVisited(value);
            }
        }

        internal void VisitDropIndexValue(SqlDropIndex value) {
            Boolean continueVisiting;
            this.OnDropIndexVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitDropIndex(value);
                this.OnDropIndexVisited(value);
            }
        }

        internal void VisitDropTableValue(SqlDropTable value) {
            Boolean continueVisiting;
            this.OnDropTableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitDropTable(value);
                this.OnDropTableVisited(value);
            }
        }

        /// <summary>
        /// Join dispatch. A false from OnJoinVisiting, or from OnCodeVisiting through the default
        /// chain, hides both sides of the join.
        /// </summary>
        internal void VisitJoinValue(SqlJoin value) {
            Boolean continueVisiting;
            this.OnJoinVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitJoin(value);
                this.OnJoinVisited(value);
            }
        }

        /// <summary>
        /// INSERT dispatch. Rows are reached only if this top-level veto passes, and then each row
        /// goes through VisitInsertingRowValue.
        /// </summary>
        internal void VisitInsertValue(SqlInsert value) {
            Boolean continueVisiting;
            this.OnInsertVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitInsert(value);
                this.OnInsertVisited(value);
            }
        }

        /// <summary>
        /// Row dispatch, reached from the INSERT body callback. A row can be vetoed on its own
        /// without affecting sibling rows or the rest of the INSERT.
        /// </summary>
        internal void VisitInsertingRowValue(IReadOnlyList<ISqlExpression> value) {
            Boolean continueVisiting;
            this.OnInsertingRowVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitInsertingRow(value);
                this.OnInsertingRowVisited(value);
            }
        }

        internal void VisitOrderByValue(SqlOrderBy value) {
            Boolean continueVisiting;
            this.OnOrderByVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOrderBy(value);
                this.OnOrderByVisited(value);
            }
        }

        internal void VisitRenameColumnValue(SqlRenameColumn value) {
            Boolean continueVisiting;
            this.OnRenameColumnVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitRenameColumn(value);
                this.OnRenameColumnVisited(value);
            }
        }

        internal void VisitRenameIndexValue(SqlRenameIndex value) {
            Boolean continueVisiting;
            this.OnRenameIndexVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitRenameIndex(value);
                this.OnRenameIndexVisited(value);
            }
        }

        internal void VisitRenameTableValue(SqlRenameTable value) {
            Boolean continueVisiting;
            this.OnRenameTableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitRenameTable(value);
                this.OnRenameTableVisited(value);
            }
        }

        /// <summary>
        /// SELECT dispatch. As an example, a subclass whose OnQueryVisiting sets false makes this
        /// skip VisitSelect and OnSelectVisited, and the statement's columns and tables are never
        /// reached.
        /// </summary>
        internal void VisitSelectValue(SqlSelect value) {
            Boolean continueVisiting;
            this.OnSelectVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitSelect(value);
                this.OnSelectVisited(value);
            }
        }

        /// <summary>
        /// CASE dispatch. WHEN pairs are visited only inside VisitCase, so vetoing the CASE also
        /// hides all of its pairs.
        /// </summary>
        internal void VisitCaseValue(SqlCase value) {
            Boolean continueVisiting;
            this.OnCaseVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitCase(value);
                this.OnCaseVisited(value);
            }
        }

        /// <summary>
        /// WHEN dispatch, reached from the CASE body. Vetoing one pair skips its condition and
        /// result but not the other pairs.
        /// </summary>
        internal void VisitWhenValue(KeyValuePair<ISqlExpression, ISqlExpression> value) {
            Boolean continueVisiting;
            this.OnWhenVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitWhen(value);
                this.OnWhenVisited(value);
            }
        }

        internal void VisitColumnValue(SqlColumn value) {
            Boolean continueVisiting;
            this.OnColumnVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitColumn(value);
                this.OnColumnVisited(value);
            }
        }

        internal void VisitConstantValue(SqlConstant value) {
            Boolean continueVisiting;
            this.OnConstantVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitConstant(value);
                this.OnConstantVisited(value);
            }
        }

        internal void VisitDirectExpressionValue(SqlDirectExpression value) {
            Boolean continueVisiting;
            this.OnDirectExpressionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitDirectExpression(value);
                this.OnDirectExpressionVisited(value);
            }
        }

        internal void VisitExistsValue(SqlExists value) {
            Boolean continueVisiting;
            this.OnExistsVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitExists(value);
                this.OnExistsVisited(value);
            }
        }

        internal void VisitListValue(SqlList value) {
            Boolean continueVisiting;
            this.OnListVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitList(value);
                this.OnListVisited(value);
            }
        }

        internal void VisitMathExpressionValue(SqlMathExpression value) {
            Boolean continueVisiting;
            this.OnMathExpressionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitMathExpression(value);
                this.OnMathExpressionVisited(value);
            }
        }

        /// <summary>
        /// Function dispatch. The function goes through the query-level chain, so statement-level
        /// filters also apply to it.
        /// </summary>
        internal void VisitFunctionValue(SqlFunction value) {
            Boolean continueVisiting;
            this.OnFunctionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitFunction(value);
                this.OnFunctionVisited(value);
            }
        }

        internal void VisitReferenceValue(SqlReference value) {
            Boolean continueVisiting;
            this.OnReferenceVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitReference(value);
                this.OnReferenceVisited(value);
            }
        }

        internal void VisitOperatorValue(SqlOperator value) {
            Boolean continueVisiting;
            this.OnOperatorVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOperator(value);
                this.OnOperatorVisited(value);
            }
        }

        internal void VisitParameterValue(SqlParam value) {
            Boolean continueVisiting;
            this.OnParameterVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitParameter(value);
                this.OnParameterVisited(value);
            }
        }

        internal void VisitTableValue(SqlTable value) {
            Boolean continueVisiting;
            this.OnTableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitTable(value);
                this.OnTableVisited(value);
            }
        }

        /// <summary>
        /// Batch dispatch. For a batch of three statements that passes its own veto, each statement
        /// then runs its own dispatch in turn before OnQueryBatchVisited fires once at the end.
        /// </summary>
        internal void VisitQueryBatchValue(SqlQueryBatch value) {
            Boolean continueVisiting;
            this.OnQueryBatchVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitQueryBatch(value);
                this.OnQueryBatchVisited(value);
            }
        }

        internal void VisitTruncateTableValue(SqlTruncateTable value) {
            Boolean continueVisiting;
            this.OnTruncateTableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitTruncateTable(value);
                this.OnTruncateTableVisited(value);
            }
        }

        internal void VisitUnionValue(SqlUnion value) {
            Boolean continueVisiting;
            this.OnUnionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitUnion(value);
                this.OnUnionVisited(value);
            }
        }

        /// <summary>
        /// UPDATE dispatch. SET pairs are reached only through VisitUpdate, so this veto covers
        /// them too.
        /// </summary>
        internal void VisitUpdateValue(SqlUpdate value) {
            Boolean continueVisiting;
            this.OnUpdateVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitUpdate(value);
                this.OnUpdateVisited(value);
            }
        }

        /// <summary>
        /// SET dispatch, reached from the UPDATE body callback. Each pair gets its own veto,
        /// independent of the others.
        /// </summary>
        internal void VisitSetValue(KeyValuePair<SqlColumn, ISqlExpression> value) {
            Boolean continueVisiting;
            this.OnSetVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitSet(value);
                this.OnSetVisited(value);
            }
        }

        internal void VisitDirectQueryValue(SqlDirectQuery value) {
            Boolean continueVisiting;
            this.OnDirectQueryVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitDirectQuery(value);
                this.OnDirectQueryVisited(value);
            }
        }

        internal void VisitVariableValue(SqlVariable value) {
            Boolean continueVisiting;
            this.OnVariableVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitVariable(value);
                this.OnVariableVisited(value);
            }
        }

        internal void VisitOlapCubeValue(OlapCube value) {
            Boolean continueVisiting;
            this.OnOlapCubeVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOlapCube(value);
                this.OnOlapCubeVisited(value);
            }
        }

        internal void VisitOlapDateDimensionValue(OlapDateDimension value) {
            Boolean continueVisiting;
            this.OnOlapDateDimensionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOlapDateDimension(value);
                this.OnOlapDateDimensionVisited(value);
            }
        }

        internal void VisitOlapScopeDimensionValue(OlapScopeDimension value) {
            Boolean continueVisiting;
            this.OnOlapScopeDimensionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOlapScopeDimension(value);
                this.OnOlapScopeDimensionVisited(value);
            }
        }

        internal void VisitOlapMeasureValue(OlapMeasure value) {
            Boolean continueVisiting;
            this.OnOlapMeasureVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOlapMeasure(value);
                this.OnOlapMeasureVisited(value);
            }
        }

        internal void VisitOlapFilterValue(OlapFilter value) {
            Boolean continueVisiting;
            this.OnOlapFilterVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOlapFilter(value);
                this.OnOlapFilterVisited(value);
            }
        }

        /// <summary>
        /// OLAP select dispatch, with the same veto and post-order rules as the SQL statements.
        /// </summary>
        internal void VisitOlapSelectValue(OlapSelect value) {
            Boolean continueVisiting;
            this.OnOlapSelectVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitOlapSelect(value);
                this.OnOlapSelectVisited(value);
            }
        }

        internal void VisitSapBwSelectValue(SapBwSelect value) {
            Boolean continueVisiting;
            this.OnSapBwSelectVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitSapBwSelect(value);
                this.OnSapBwSelectVisited(value);
            }
        }

        /// <summary>
        /// This dispatch is public, not internal like the others, so code outside the assembly can
        /// send its own ISqlCode kinds through the custom hooks. It does no null check of its own,
        /// so null reaches the hook overrides unchanged.
        /// </summary>
        public void VisitCustomExpressionValue(ISqlCode value) {
            Boolean continueVisiting;
            this.OnCustomExpressionVisiting(value, out continueVisiting);
            if (continueVisiting) {
                this.VisitCustomExpression(value);
                this.OnCustomExpressionVisited(value);
            }
        }
    }
}
