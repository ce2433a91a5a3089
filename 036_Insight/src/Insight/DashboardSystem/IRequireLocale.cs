/*
 * Lets a component receive a locale string through a read-write property.
 */
namespace Insight.DashboardSystem
{
    public interface IRequireLocale
    {
        string Locale { get; set; }
    }
}
