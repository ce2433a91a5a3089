/*
 * Empty abstract base from which property-grid proxy classes such as PGComponentForDDProxy derive.
 */
namespace IxbeDor.Insight.DataDefs.PropertyGridProxies
{
    public abstract class PGProxyBase
    {
    }
}
