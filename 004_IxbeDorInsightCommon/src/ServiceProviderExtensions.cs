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

        /// <summary>
        /// The service of type T; throws when the provider has none.
        /// </summary>
        public static T GetRequiredService<T>(this IServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            var service = provider.GetService(typeof(T));
            if (service == null)
                throw new InvalidOperationException(string.Format("No service of type '{0}' is registered.", typeof(T).FullName));

            return (T)service;
        }
    }
}
