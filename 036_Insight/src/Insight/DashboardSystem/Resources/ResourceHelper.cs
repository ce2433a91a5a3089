/*
 * Reads a resource text by enum value: the value's name selects a public instance field of the
 * resource object.
 */
using System.Reflection;

namespace Insight.DashboardSystem.Resources
{
    public static class ResourceHelper
    {
        public static string GetValue<T>(this IResource<T> resource, T name)
        {
            var fieldInfo = resource.GetType().GetField(name.ToString(), BindingFlags.Public | BindingFlags.Instance);

            // Example: PageNames with EPageType.Login returns "Login"; EPageType.Default has no
            // such field and gives an empty string.
            if (fieldInfo != null)
                return (string)fieldInfo.GetValue(resource);
            return string.Empty;
        }
    }
}
