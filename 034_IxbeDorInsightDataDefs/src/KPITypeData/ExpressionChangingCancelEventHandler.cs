/*
 * Handler signature taking a source object and ExpressionChangingCancelEventArgs.
 */
namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    public delegate void ExpressionChangingCancelEventHandler(object source, ExpressionChangingCancelEventArgs args);
}
