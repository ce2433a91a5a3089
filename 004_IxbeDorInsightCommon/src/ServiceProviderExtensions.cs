using System;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Typed lookups on an <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// The service of type T, or the type's default when the provider has none.
        /// </summary>
        public static T GetService<T>(this IServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            return (T)provider.GetService(typeof(T));
        }
    }
}
