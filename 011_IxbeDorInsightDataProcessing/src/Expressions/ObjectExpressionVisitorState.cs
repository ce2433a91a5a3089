/*
 * Gives visitors of ObjectExpression trees their state, turning a node into text through its own
 * ToExpressionString with the state's FormatProvider, and giving null for a null node.
 */
namespace IxbeDor.Insight.DataProcessing.Expressions
{
    public class ObjectExpressionVisitorState<TResult> : VisitorState<ObjectExpression, TResult>
    {
        public ObjectExpressionVisitorState(
            VisitorParameters<TResult>? parameters = null)
                : base(parameters)
        {
        }

        protected override string ToExpressionString(ObjectExpression expression)
            => expression == null
                ? null!
                : expression.ToExpressionString(FormatProvider);
    }
}
