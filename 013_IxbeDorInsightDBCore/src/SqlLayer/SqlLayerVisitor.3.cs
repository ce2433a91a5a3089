/*
 * Walks a tree of SQL code objects with a visitor whose every step can be overridden. Each node
 * kind has up to three virtual members: an On…Visiting hook that can stop traversal, a Visit…
 * method that walks the node's children, and an On…Visited hook. Internal …Value wrappers run them
 * in that order. When a wrapper runs, its Visiting hook fires before the node's children and its
 * Visited hook fires after all of them, so the walk is depth-first with pre- and post-order
 * callbacks. By default each specific hook hands off to a more general one (Select → Query →
 * Expression → Operand → Code), so one override of a general hook reaches every node kind that
 * chains to it.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Base for SQL-layer visitors; a subclass overrides only the hooks it needs, and every
    /// unoverridden hook forwards to its more general parent, ending in OnCodeVisiting (default
    /// true) or the empty OnCodeVisited.
    /// </summary>
    public abstract class SqlLayerVisitor
    {
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
        public void Visit(ISQLCodeContainer value)
        {
            // A null root is rejected here. The explicit cast that follows throws
            // InvalidCastException if the container does not also implement ISqlLayerVisitable.
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            ((ISqlLayerVisitable)value).AcceptVisitor(this);
        }

        /// <summary>
        /// DebuggerNonUserCode makes the debugger treat these base hooks as non-user code, so with
        /// Just My Code on, stepping passes through the forwarding chain instead of into each link.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnCodeVisiting(ISQLCodeContainer value, out bool continueVisiting)
        {
            // Default is to keep going, so a visitor with no overrides walks the whole tree.
            continueVisiting = true;
        }

        /// <summary>
        /// Root of the Visited chain. It is empty, so by default the post-order callbacks do
        /// nothing.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnCodeVisited(ISQLCodeContainer value)
        {
        }

        /// <summary>
        /// Operand level sits right under Code. SQLOperator stops here, while expressions, queries
        /// and OLAP dimensions pass through on the way up.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnOperandVisiting(ISQLOperand value, out bool continueVisiting)
        {
            // Forwarding keeps the flag the base sets. An override that skips this call must
            // assign continueVisiting itself, because the C# out rule requires it.
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Post-order twin of OnOperandVisiting; it forwards to OnCodeVisited so both chains climb
        /// the same levels.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnOperandVisited(ISQLOperand value)
        {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Expression level: most value-like nodes (column, constant, list, case, parameter, alias,
        /// variable and others) reach Operand through here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnExpressionVisiting(ISQLExpression value, out bool continueVisiting)
        {
            this.OnOperandVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Post-order twin of OnExpressionVisiting, climbing to OnOperandVisited.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnExpressionVisited(ISQLExpression value)
        {
            this.OnOperandVisited(value);
        }

        /// <summary>
        /// Shared level for the OLAP date, scope and measure nodes. It forwards to the Expression
        /// level, so a dimension override runs before the Expression, Operand and Code hooks unless
        /// it drops the base call.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnOlapDimensionVisiting(OlapDimension value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Post-order twin of the OLAP dimension hook, forwarding to OnExpressionVisited.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnOlapDimensionVisited(OlapDimension value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Query level, reached from DDL, DML, union, batch, direct query, OLAP select and function
        /// hooks. Example for a Select: OnSelectVisiting → OnQueryVisiting → OnExpressionVisiting →
        /// OnOperandVisiting → OnCodeVisiting, which yields true.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnQueryVisiting(ISQLQuery value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Post-order twin of OnQueryVisiting, forwarding to OnExpressionVisited.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected virtual void OnQueryVisited(ISQLQuery value)
        {
            this.OnExpressionVisited(value);
        }

        #region Code
        /// <summary>
        /// Pre-order hook for ALTER TABLE. It joins the chain at Query, so a Query-level override
        /// also sees this node.
        /// </summary>
        protected virtual void OnAlterTableVisiting(AlterTable value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Child traversal is delegated to SqlLayerVisitors.VisitAlterTable. Each child it yields
        /// is sent back through item.AcceptVisitor(this), so it re-enters this same visitor and
        /// gets its own Visiting/Visit/Visited cycle.
        /// </summary>
        protected virtual void VisitAlterTable(AlterTable value)
        {
            SqlLayerVisitors.VisitAlterTable(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Runs only after VisitAlterTable has finished with all children. It is skipped entirely
        /// when the Visiting hook returned false.
        /// </summary>
        protected virtual void OnAlterTableVisited(AlterTable value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// AutoIncrementValue joins the chain at Expression, not Query, so Query-level overrides
        /// never see it.
        /// </summary>
        protected virtual void OnAutoIncrementValueVisiting(AutoIncrementValue value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Empty by default: this node is treated as a leaf, and no children are visited unless a
        /// subclass adds them.
        /// </summary>
        protected virtual void VisitAutoIncrementValue(AutoIncrementValue value)
        {
        }

        protected virtual void OnAutoIncrementValueVisited(AutoIncrementValue value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// CREATE INDEX joins the chain at the Query level.
        /// </summary>
        protected virtual void OnCreateIndexVisiting(CreateIndex value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Same delegation as the other composite nodes. Overriding this without calling base stops
        /// the walk into this node's children, but the Visited hook still runs.
        /// </summary>
        protected virtual void VisitCreateIndex(CreateIndex value)
        {
            SqlLayerVisitors.VisitCreateIndex(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnCreateIndexVisited(CreateIndex value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// CREATE TABLE joins the chain at the Query level.
        /// </summary>
        protected virtual void OnCreateTableVisiting(CreateTable value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Children of a CREATE TABLE are produced by SqlLayerVisitors and dispatched back through
        /// AcceptVisitor.
        /// </summary>
        protected virtual void VisitCreateTable(CreateTable value)
        {
            SqlLayerVisitors.VisitCreateTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnCreateTableVisited(CreateTable value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// DELETE joins the chain at the Query level.
        /// </summary>
        protected virtual void OnDeleteVisiting(Delete value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDelete(Delete value)
        {
            SqlLayerVisitors.VisitDelete(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnDeleteVisited(Delete value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// DROP INDEX joins the chain at the Query level.
        /// </summary>
        protected virtual void OnDropIndexVisiting(DropIndex value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDropIndex(DropIndex value)
        {
            SqlLayerVisitors.VisitDropIndex(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnDropIndexVisited(DropIndex value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// DROP TABLE joins the chain at the Query level.
        /// </summary>
        protected virtual void OnDropTableVisiting(DropTable value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDropTable(DropTable value)
        {
            SqlLayerVisitors.VisitDropTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnDropTableVisited(DropTable value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Join goes straight to OnCodeVisiting and skips Operand, Expression and Query, so only a
        /// Code-level or Join-specific override can prune it.
        /// </summary>
        protected virtual void OnJoinVisiting(Join value, out bool continueVisiting)
        {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// The join's parts are dispatched one by one back into this visitor, so a table or
        /// condition inside a join gets its own hooks.
        /// </summary>
        protected virtual void VisitJoin(Join value)
        {
            SqlLayerVisitors.VisitJoin(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Post-order hook for a join, forwarding directly to OnCodeVisited to match the Visiting
        /// side.
        /// </summary>
        protected virtual void OnJoinVisited(Join value)
        {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// INSERT joins the chain at the Query level.
        /// </summary>
        protected virtual void OnInsertVisiting(Insert value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitInsert(Insert value)
        {
            // Two callbacks are passed. Items go through AcceptVisitor, but each row of values
            // goes through VisitInsertingRowValue, because a row is a plain list with no
            // AcceptVisitor of its own. That wrapper gives every row its own
            // Visiting/Visit/Visited cycle.
            SqlLayerVisitors.VisitInsert(value, item => item.AcceptVisitor(this), item => VisitInsertingRowValue(item));
        }

        protected virtual void OnInsertVisited(Insert value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Not part of the forwarding chain: it sets the flag directly, so overriding
        /// OnCodeVisiting has no effect on rows. A subclass must override this hook to skip a row.
        /// </summary>
        protected virtual void OnInsertingRowVisiting(IReadOnlyList<ISQLExpression> value, out bool continueVisiting)
        {
            continueVisiting = true;
        }

        /// <summary>
        /// Each expression in the row is dispatched through AcceptVisitor, so the row's values get
        /// their normal typed hooks.
        /// </summary>
        protected virtual void VisitInsertingRow(IReadOnlyList<ISQLExpression> value)
        {
            SqlLayerVisitors.VisitInsertingRow(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Empty, and not chained to OnCodeVisited, so generic post-order logic never sees a row
        /// list.
        /// </summary>
        protected virtual void OnInsertingRowVisited(IReadOnlyList<ISQLExpression> value)
        {
        }

        /// <summary>
        /// ORDER BY items go directly to the Code level, like joins.
        /// </summary>
        protected virtual void OnOrderByItemVisiting(OrderByItem value, out bool continueVisiting)
        {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// The item's content is dispatched back into this visitor through AcceptVisitor.
        /// </summary>
        protected virtual void VisitOrderByItem(OrderByItem value)
        {
            SqlLayerVisitors.VisitOrderByItem(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnOrderByItemVisited(OrderByItem value)
        {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Column rename joins the chain at the Query level.
        /// </summary>
        protected virtual void OnRenameColumnVisiting(RenameColumn value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitRenameColumn(RenameColumn value)
        {
            SqlLayerVisitors.VisitRenameColumn(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnRenameColumnVisited(RenameColumn value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Index rename joins the chain at the Query level.
        /// </summary>
        protected virtual void OnRenameIndexVisiting(RenameIndex value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitRenameIndex(RenameIndex value)
        {
            SqlLayerVisitors.VisitRenameIndex(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnRenameIndexVisited(RenameIndex value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Table rename joins the chain at the Query level.
        /// </summary>
        protected virtual void OnRenameTableVisiting(RenameTable value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitRenameTable(RenameTable value)
        {
            SqlLayerVisitors.VisitRenameTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnRenameTableVisited(RenameTable value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// SELECT joins the chain at the Query level. Returning false here skips the SELECT's
        /// children and its OnSelectVisited call together.
        /// </summary>
        protected virtual void OnSelectVisiting(Select value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Children of a SELECT are listed by SqlLayerVisitors.VisitSelect; each re-enters this
        /// visitor, so nested selects recurse through the same hooks.
        /// </summary>
        protected virtual void VisitSelect(Select value)
        {
            SqlLayerVisitors.VisitSelect(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnSelectVisited(Select value)
        {
            this.OnQueryVisited(value);
        }

        #region Expression
        /// <summary>
        /// CASE joins the chain at the Expression level.
        /// </summary>
        protected virtual void OnCaseVisiting(SQLCase value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitCase(SQLCase value)
        {
            // As with VisitInsert, ordinary items go through AcceptVisitor, while each WHEN/THEN
            // pair, being a KeyValuePair, goes through VisitWhenValue to get its own hooks.
            SqlLayerVisitors.VisitCase(value, item => item.AcceptVisitor(this), item => VisitWhenValue(item));
        }

        protected virtual void OnCaseVisited(SQLCase value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// A WHEN/THEN pair is not in the forwarding chain, so only an override of this hook can
        /// skip one.
        /// </summary>
        protected virtual void OnWhenVisiting(KeyValuePair<ISQLExpression, ISQLExpression> value, out bool continueVisiting)
        {
            continueVisiting = true;
        }

        /// <summary>
        /// Both sides of the pair are dispatched through AcceptVisitor by
        /// SqlLayerVisitors.VisitWhen.
        /// </summary>
        protected virtual void VisitWhen(KeyValuePair<ISQLExpression, ISQLExpression> value)
        {
            SqlLayerVisitors.VisitWhen(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Empty and unchained, like the other pair and row Visited hooks.
        /// </summary>
        protected virtual void OnWhenVisited(KeyValuePair<ISQLExpression, ISQLExpression> value)
        {
        }

        /// <summary>
        /// Column references join the chain at the Expression level.
        /// </summary>
        protected virtual void OnColumnVisiting(SQLColumn value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// A column still has children that SqlLayerVisitors.VisitColumn passes back through
        /// AcceptVisitor.
        /// </summary>
        protected virtual void VisitColumn(SQLColumn value)
        {
            SqlLayerVisitors.VisitColumn(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnColumnVisited(SQLColumn value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Constants join the chain at the Expression level.
        /// </summary>
        protected virtual void OnConstantVisiting(SQLConstant value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Empty: constants are leaves by default.
        /// </summary>
        protected virtual void VisitConstant(SQLConstant value)
        {
        }

        protected virtual void OnConstantVisited(SQLConstant value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Direct expressions join the chain at the Expression level and are leaves by default.
        /// </summary>
        protected virtual void OnDirectExpressionVisiting(SQLDirectExpression value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDirectExpression(SQLDirectExpression value)
        {
        }

        protected virtual void OnDirectExpressionVisited(SQLDirectExpression value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// EXISTS joins the chain at Expression. Its children are dispatched by VisitExists below,
        /// so an inner query still gets its own Query-level hooks.
        /// </summary>
        protected virtual void OnExistsVisiting(SqlExists value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitExists(SqlExists value)
        {
            SqlLayerVisitors.VisitExists(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnExistsVisited(SqlExists value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Lists join the chain at Expression. Each element is dispatched separately by VisitList.
        /// </summary>
        protected virtual void OnListVisiting(SQLList value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitList(SQLList value)
        {
            SqlLayerVisitors.VisitList(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnListVisited(SQLList value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Math expressions join the chain at the Expression level.
        /// </summary>
        protected virtual void OnMathExpressionVisiting(SQLMathExpression value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// The operands of a math expression are each dispatched back through AcceptVisitor, so
        /// nested arithmetic recurses.
        /// </summary>
        protected virtual void VisitMathExpression(SQLMathExpression value)
        {
            SqlLayerVisitors.VisitMathExpression(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnMathExpressionVisited(SQLMathExpression value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Functions join the chain at Query, not Expression, so a Query-level override also fires
        /// for every function call.
        /// </summary>
        protected virtual void OnFunctionVisiting(SQLFunction value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Function arguments or other children come from SqlLayerVisitors.VisitFunction and
        /// re-enter this visitor.
        /// </summary>
        protected virtual void VisitFunction(SQLFunction value)
        {
            SqlLayerVisitors.VisitFunction(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Matches the Visiting side by forwarding to OnQueryVisited.
        /// </summary>
        protected virtual void OnFunctionVisited(SQLFunction value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Aliased objects join the chain at Expression. The aliased inner object is reached
        /// through VisitAlias and gets its own hooks.
        /// </summary>
        protected virtual void OnAliasVisiting(SQLObjectWithAlias value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitAlias(SQLObjectWithAlias value)
        {
            SqlLayerVisitors.VisitAlias(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnAliasVisited(SQLObjectWithAlias value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// Operators sit one level higher than expressions: they forward to OnOperandVisiting, so
        /// Expression-level overrides do not see them.
        /// </summary>
        protected virtual void OnOperatorVisiting(SQLOperator value, out bool continueVisiting)
        {
            this.OnOperandVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Empty: operators are leaves by default.
        /// </summary>
        protected virtual void VisitOperator(SQLOperator value)
        {
        }

        /// <summary>
        /// Forwards to OnOperandVisited to match the Visiting side.
        /// </summary>
        protected virtual void OnOperatorVisited(SQLOperator value)
        {
            this.OnOperandVisited(value);
        }

        /// <summary>
        /// Parameters join the chain at Expression and are leaves by default.
        /// </summary>
        protected virtual void OnParameterVisiting(SQLParameter value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitParameter(SQLParameter value)
        {
        }

        protected virtual void OnParameterVisited(SQLParameter value)
        {
            this.OnExpressionVisited(value);
        }

        #endregion

        #region Query
        /// <summary>
        /// Tables go straight to the Code level and are leaves by default.
        /// </summary>
        protected virtual void OnTableVisiting(SQLTable value, out bool continueVisiting)
        {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        protected virtual void VisitTable(SQLTable value)
        {
        }

        protected virtual void OnTableVisited(SQLTable value)
        {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Query batches join the chain at Query. Returning false here skips every query in the
        /// batch.
        /// </summary>
        protected virtual void OnQueryBatchVisiting(SQLQueryBatch value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Each query in the batch is dispatched through AcceptVisitor, so each gets its full set
        /// of hooks.
        /// </summary>
        protected virtual void VisitQueryBatch(SQLQueryBatch value)
        {
            SqlLayerVisitors.VisitQueryBatch(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnQueryBatchVisited(SQLQueryBatch value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// TRUNCATE TABLE joins the chain at the Query level.
        /// </summary>
        protected virtual void OnTruncateTableVisiting(TruncateTable value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitTruncateTable(TruncateTable value)
        {
            SqlLayerVisitors.VisitTruncateTable(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnTruncateTableVisited(TruncateTable value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// UNION joins the chain at Query. Its member queries are dispatched by VisitUnion and fire
        /// Query hooks of their own.
        /// </summary>
        protected virtual void OnUnionVisiting(Union value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitUnion(Union value)
        {
            SqlLayerVisitors.VisitUnion(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnUnionVisited(Union value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// UPDATE joins the chain at the Query level.
        /// </summary>
        protected virtual void OnUpdateVisiting(Update value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitUpdate(Update value)
        {
            // Ordinary parts go through AcceptVisitor. Each column/value assignment is a
            // KeyValuePair, so it goes through VisitSetValue to get Set hooks.
            SqlLayerVisitors.VisitUpdate(value, item => item.AcceptVisitor(this), item => VisitSetValue(item));
        }

        protected virtual void OnUpdateVisited(Update value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// SET pairs are outside the forwarding chain, so only this hook can skip a single
        /// assignment.
        /// </summary>
        protected virtual void OnSetVisiting(KeyValuePair<SQLColumn, ISQLExpression> value, out bool continueVisiting)
        {
            continueVisiting = true;
        }

        /// <summary>
        /// Both the target column and the assigned expression are dispatched through AcceptVisitor
        /// by SqlLayerVisitors.VisitSet.
        /// </summary>
        protected virtual void VisitSet(KeyValuePair<SQLColumn, ISQLExpression> value)
        {
            SqlLayerVisitors.VisitSet(value, item => item.AcceptVisitor(this));
        }

        /// <summary>
        /// Empty and unchained, like the other pair hooks.
        /// </summary>
        protected virtual void OnSetVisited(KeyValuePair<SQLColumn, ISQLExpression> value)
        {
        }

        /// <summary>
        /// Direct queries join the chain at Query and are leaves by default.
        /// </summary>
        protected virtual void OnDirectQueryVisiting(SqlDirectQuery value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitDirectQuery(SqlDirectQuery value)
        {
        }

        protected virtual void OnDirectQueryVisited(SqlDirectQuery value)
        {
            this.OnQueryVisited(value);
        }

        /// <summary>
        /// Variables join the chain at Expression and are leaves by default.
        /// </summary>
        protected virtual void OnVariableVisiting(SqlVariable value, out bool continueVisiting)
        {
            this.OnExpressionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitVariable(SqlVariable value)
        {
        }

        protected virtual void OnVariableVisited(SqlVariable value)
        {
            this.OnExpressionVisited(value);
        }

        /// <summary>
        /// OLAP cubes go straight to the Code level and are leaves by default.
        /// </summary>
        protected virtual void OnOlapCubeVisiting(OlapCube value, out bool continueVisiting)
        {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapCube(OlapCube value)
        {
        }

        protected virtual void OnOlapCubeVisited(OlapCube value)
        {
            this.OnCodeVisited(value);
        }

        /// <summary>
        /// Chain for a date dimension: OlapDimension → Expression → Operand → Code.
        /// </summary>
        protected virtual void OnOlapDateDimensionVisiting(OlapDateDimension value, out bool continueVisiting)
        {
            this.OnOlapDimensionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapDateDimension(OlapDateDimension value)
        {
        }

        protected virtual void OnOlapDateDimensionVisited(OlapDateDimension value)
        {
            this.OnOlapDimensionVisited(value);
        }

        /// <summary>
        /// Scope dimensions follow the same OlapDimension chain as date dimensions.
        /// </summary>
        protected virtual void OnOlapScopeDimensionVisiting(OlapScopeDimension value, out bool continueVisiting)
        {
            this.OnOlapDimensionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapScopeDimension(OlapScopeDimension value)
        {
        }

        protected virtual void OnOlapScopeDimensionVisited(OlapScopeDimension value)
        {
            this.OnOlapDimensionVisited(value);
        }

        /// <summary>
        /// Measures also chain through OnOlapDimensionVisiting, so one dimension-level override
        /// covers date, scope and measure nodes.
        /// </summary>
        protected virtual void OnOlapMeasureVisiting(OlapMeasure value, out bool continueVisiting)
        {
            this.OnOlapDimensionVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapMeasure(OlapMeasure value)
        {
        }

        protected virtual void OnOlapMeasureVisited(OlapMeasure value)
        {
            this.OnOlapDimensionVisited(value);
        }

        /// <summary>
        /// OLAP select joins the chain at Query. Its children are dispatched by VisitOlapSelect
        /// below.
        /// </summary>
        protected virtual void OnOlapSelectVisiting(OlapSelect value, out bool continueVisiting)
        {
            this.OnQueryVisiting(value, out continueVisiting);
        }

        protected virtual void VisitOlapSelect(OlapSelect value)
        {
            SqlLayerVisitors.VisitOlapSelect(value, item => item.AcceptVisitor(this));
        }

        protected virtual void OnOlapSelectVisited(OlapSelect value)
        {
            this.OnQueryVisited(value);
        }

        #endregion

        /// <summary>
        /// Hooks for code containers without a dedicated type. They go straight to the Code level.
        /// </summary>
        protected virtual void OnCustomExpressionVisiting(ISQLCodeContainer value, out bool continueVisiting)
        {
            this.OnCodeVisiting(value, out continueVisiting);
        }

        /// <summary>
        /// Empty: custom expressions are leaves unless a subclass walks them.
        /// </summary>
        protected virtual void VisitCustomExpression(ISQLCodeContainer value)
        {
        }

        protected virtual void OnCustomExpressionVisited(ISQLCodeContainer value)
        {
            this.OnCodeVisited(value);
        }
        #endregion

        #region Wrappers

        #region Code


        /// <summary>
        /// Wrapper pattern shared by every …Value method: ask the Visiting hook, then on true walk
        /// the children and call the Visited hook. On false the node is skipped as a whole, and
        /// Visited does not run, so Visiting and Visited calls are not balanced.
        /// </summary>
        internal void VisitAlterTableValue(AlterTable value)
        {
            // Left unassigned on purpose; the out parameter forces the hook chain to set it before
            // it is read.
            bool continueVisiting;
            this.OnAlterTableVisiting(value, out continueVisiting);
            // Only this flag decides whether the node's subtree is walked, so there is no way to
            // skip children while still getting the Visited callback except by overriding the
            // Visit method.
            if (continueVisiting)
            {
                this.VisitAlterTable(value);
                // Runs after VisitAlterTable returns, so every child's own Visited hook has
                // already fired.
                this.OnAlterTableVisited(value);
            }
        }

        /// <summary>
        /// Same skip-or-walk pattern for AutoIncrementValue. Its Visit method is empty, so on true
        /// only the two hooks run.
        /// </summary>
        internal void VisitAutoIncrementValueValue(AutoIncrementValue value)
        {
            bool continueVisiting;
            this.OnAutoIncrementValueVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitAutoIncrementValue(value);
                this.OnAutoIncrementValueVisited(value);
            }
        }

        internal void VisitCreateIndexValue(CreateIndex value)
        {
            bool continueVisiting;
            this.OnCreateIndexVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitCreateIndex(value);
                this.OnCreateIndexVisited(value);
            }
        }

        internal void VisitCreateTableValue(CreateTable value)
        {
            bool continueVisiting;
            this.OnCreateTableVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitCreateTable(value);
                this.OnCreateTableVisited(value);
            }
        }

        internal void VisitDeleteValue(Delete value)
        {
            bool continueVisiting;
            this.OnDeleteVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitDelete(value);
                this.OnDeleteVisited(value);
            }
        }

        internal void VisitDropIndexValue(DropIndex value)
        {
            bool continueVisiting;
            this.OnDropIndexVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitDropIndex(value);
                this.OnDropIndexVisited(value);
            }
        }

        internal void VisitDropTableValue(DropTable value)
        {
            bool continueVisiting;
            this.OnDropTableVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitDropTable(value);
                this.OnDropTableVisited(value);
            }
        }

        internal void VisitJoinValue(Join value)
        {
            bool continueVisiting;
            this.OnJoinVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitJoin(value);
                this.OnJoinVisited(value);
            }
        }

        /// <summary>
        /// INSERT wrapper. Rows reached through VisitInsert come back through
        /// VisitInsertingRowValue, so pruning the INSERT here also prunes all its rows.
        /// </summary>
        internal void VisitInsertValue(Insert value)
        {
            bool continueVisiting;
            this.OnInsertVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitInsert(value);
                this.OnInsertVisited(value);
            }
        }

        /// <summary>
        /// Called from the callback passed in VisitInsert. It gives each row the same three-step
        /// cycle as typed nodes, using hooks that do not reach OnCodeVisiting.
        /// </summary>
        internal void VisitInsertingRowValue(IReadOnlyList<ISQLExpression> value)
        {
            bool continueVisiting;
            this.OnInsertingRowVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitInsertingRow(value);
                this.OnInsertingRowVisited(value);
            }
        }

        internal void VisitOrderByItemValue(OrderByItem value)
        {
            bool continueVisiting;
            this.OnOrderByItemVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOrderByItem(value);
                this.OnOrderByItemVisited(value);
            }
        }

        internal void VisitRenameColumnValue(RenameColumn value)
        {
            bool continueVisiting;
            this.OnRenameColumnVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitRenameColumn(value);
                this.OnRenameColumnVisited(value);
            }
        }

        internal void VisitRenameIndexValue(RenameIndex value)
        {
            bool continueVisiting;
            this.OnRenameIndexVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitRenameIndex(value);
                this.OnRenameIndexVisited(value);
            }
        }

        internal void VisitRenameTableValue(RenameTable value)
        {
            bool continueVisiting;
            this.OnRenameTableVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitRenameTable(value);
                this.OnRenameTableVisited(value);
            }
        }

        /// <summary>
        /// SELECT wrapper. A false result drops the whole SELECT subtree, including nested queries
        /// reached through its children.
        /// </summary>
        internal void VisitSelectValue(Select value)
        {
            bool continueVisiting;
            this.OnSelectVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitSelect(value);
                this.OnSelectVisited(value);
            }
        }
        #endregion

        #region Expression
        /// <summary>
        /// CASE wrapper. The WHEN pairs are reached through VisitCase, so a false result here also
        /// skips every WHEN hook.
        /// </summary>
        internal void VisitCaseValue(SQLCase value)
        {
            bool continueVisiting;
            this.OnCaseVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitCase(value);
                this.OnCaseVisited(value);
            }
        }

        /// <summary>
        /// Called from the callback in VisitCase once per WHEN/THEN pair.
        /// </summary>
        internal void VisitWhenValue(KeyValuePair<ISQLExpression, ISQLExpression> value)
        {
            bool continueVisiting;
            this.OnWhenVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitWhen(value);
                this.OnWhenVisited(value);
            }
        }

        internal void VisitColumnValue(SQLColumn value)
        {
            bool continueVisiting;
            this.OnColumnVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitColumn(value);
                this.OnColumnVisited(value);
            }
        }

        internal void VisitConstantValue(SQLConstant value)
        {
            bool continueVisiting;
            this.OnConstantVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitConstant(value);
                this.OnConstantVisited(value);
            }
        }

        internal void VisitDirectExpressionValue(SQLDirectExpression value)
        {
            bool continueVisiting;
            this.OnDirectExpressionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitDirectExpression(value);
                this.OnDirectExpressionVisited(value);
            }
        }

        internal void VisitExistsValue(SqlExists value)
        {
            bool continueVisiting;
            this.OnExistsVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitExists(value);
                this.OnExistsVisited(value);
            }
        }

        internal void VisitListValue(SQLList value)
        {
            bool continueVisiting;
            this.OnListVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitList(value);
                this.OnListVisited(value);
            }
        }

        internal void VisitMathExpressionValue(SQLMathExpression value)
        {
            bool continueVisiting;
            this.OnMathExpressionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitMathExpression(value);
                this.OnMathExpressionVisited(value);
            }
        }

        /// <summary>
        /// Function wrapper. Because functions use Query-level hooks, a Query-level override that
        /// returns false also skips function arguments.
        /// </summary>
        internal void VisitFunctionValue(SQLFunction value)
        {
            bool continueVisiting;
            this.OnFunctionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitFunction(value);
                this.OnFunctionVisited(value);
            }
        }

        internal void VisitAliasValue(SQLObjectWithAlias value)
        {
            bool continueVisiting;
            this.OnAliasVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitAlias(value);
                this.OnAliasVisited(value);
            }
        }

        internal void VisitOperatorValue(SQLOperator value)
        {
            bool continueVisiting;
            this.OnOperatorVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOperator(value);
                this.OnOperatorVisited(value);
            }
        }

        internal void VisitParameterValue(SQLParameter value)
        {
            bool continueVisiting;
            this.OnParameterVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitParameter(value);
                this.OnParameterVisited(value);
            }
        }
        #endregion

        #region Query

        internal void VisitTableValue(SQLTable value)
        {
            bool continueVisiting;
            this.OnTableVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitTable(value);
                this.OnTableVisited(value);
            }
        }

        /// <summary>
        /// Batch wrapper. On false no contained query is visited and OnQueryBatchVisited is not
        /// called.
        /// </summary>
        internal void VisitQueryBatchValue(SQLQueryBatch value)
        {
            bool continueVisiting;
            this.OnQueryBatchVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitQueryBatch(value);
                this.OnQueryBatchVisited(value);
            }
        }

        internal void VisitTruncateTableValue(TruncateTable value)
        {
            bool continueVisiting;
            this.OnTruncateTableVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitTruncateTable(value);
                this.OnTruncateTableVisited(value);
            }
        }

        internal void VisitUnionValue(Union value)
        {
            bool continueVisiting;
            this.OnUnionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitUnion(value);
                this.OnUnionVisited(value);
            }
        }

        /// <summary>
        /// UPDATE wrapper. Its SET pairs come back through VisitSetValue from the callback in
        /// VisitUpdate.
        /// </summary>
        internal void VisitUpdateValue(Update value)
        {
            bool continueVisiting;
            this.OnUpdateVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitUpdate(value);
                this.OnUpdateVisited(value);
            }
        }

        /// <summary>
        /// Called once per column/value assignment from VisitUpdate, running the unchained Set
        /// hooks around VisitSet.
        /// </summary>
        internal void VisitSetValue(KeyValuePair<SQLColumn, ISQLExpression> value)
        {
            bool continueVisiting;
            this.OnSetVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitSet(value);
                this.OnSetVisited(value);
            }
        }

        internal void VisitDirectQueryValue(SqlDirectQuery value)
        {
            bool continueVisiting;
            this.OnDirectQueryVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitDirectQuery(value);
                this.OnDirectQueryVisited(value);
            }
        }

        internal void VisitVariableValue(SqlVariable value)
        {
            bool continueVisiting;
            this.OnVariableVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitVariable(value);
                this.OnVariableVisited(value);
            }
        }

        internal void VisitOlapCubeValue(OlapCube value)
        {
            bool continueVisiting;
            this.OnOlapCubeVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOlapCube(value);
                this.OnOlapCubeVisited(value);
            }
        }

        internal void VisitOlapDateDimensionValue(OlapDateDimension value)
        {
            bool continueVisiting;
            this.OnOlapDateDimensionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOlapDateDimension(value);
                this.OnOlapDateDimensionVisited(value);
            }
        }

        internal void VisitOlapScopeDimensionValue(OlapScopeDimension value)
        {
            bool continueVisiting;
            this.OnOlapScopeDimensionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOlapScopeDimension(value);
                this.OnOlapScopeDimensionVisited(value);
            }
        }

        internal void VisitOlapMeasureValue(OlapMeasure value)
        {
            bool continueVisiting;
            this.OnOlapMeasureVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOlapMeasure(value);
                this.OnOlapMeasureVisited(value);
            }
        }

        /// <summary>
        /// OLAP select wrapper, following the same skip-or-walk pattern.
        /// </summary>
        internal void VisitOlapSelectValue(OlapSelect value)
        {
            bool continueVisiting;
            this.OnOlapSelectVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitOlapSelect(value);
                this.OnOlapSelectVisited(value);
            }
        }
        #endregion
        /// <summary>
        /// Public, unlike the internal wrappers, so code outside this assembly can send its own
        /// container types through the Custom hooks, which forward to the Code level.
        /// </summary>
        public void VisitCustomExpressionValue(ISQLCodeContainer value)
        {
            bool continueVisiting;
            this.OnCustomExpressionVisiting(value, out continueVisiting);
            if (continueVisiting)
            {
                this.VisitCustomExpression(value);
                this.OnCustomExpressionVisited(value);
            }
        }
        #endregion
    }
}
