/*
 * Keeps a process-wide registry of service instances in a ConcurrentDictionary, so any thread can
 * register or look up services without further locking. Entries are keyed by the type argument
 * used at registration, and lookups must use that same type: an instance registered as an
 * interface is not found under its concrete class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using log4net;

namespace IxbeDor.Insight.Common
{
    public static class GlobalServiceProvider
    {
        private static ILog Log { get; } = LogManager.GetLogger(typeof(GlobalServiceProvider));

        private static ConcurrentDictionary<Type, Object> Services { get; } = new ConcurrentDictionary<Type, Object>();

        public static T RegisterService<T>(T serviceInstance) where T : class
        {
            if (serviceInstance == null) throw new ArgumentNullException(nameof(serviceInstance));
            // Registering twice under the same type replaces the earlier instance rather than
            // failing.
            Services.AddOrUpdate(typeof(T), serviceInstance, (key, existing) => serviceInstance);
            return serviceInstance;
        }

        public static T GetService<T>()
        {
            if (Services.TryGetValue(typeof(T), out Object? instance))
            {
                return (T)instance;

            }

            // GetService logs a missing service before throwing KeyNotFoundException.
            // TryGetService and GetOptionalService report absence with false or null instead.
            String message = $"Service {typeof(T).Name} is not found";
            Log.Error(message);
            throw new KeyNotFoundException(message);
        }


        /// <summary>
        /// Tries to get a registered service without throwing when it is missing.
        /// </summary>
        /// <returns type="System.Boolean">True if the service was found, false otherwise.</returns>
        public static Boolean TryGetService<T>(out T service) where T : class
        {
            if (Services.TryGetValue(typeof(T), out Object? instance))
            {
                service = (T)instance;
                return true;
            }

            service = null;
            return false;
        }

        public static Object GetOptionalService(Type serviceType)
        {
            return Services.TryGetValue(serviceType, out Object? instance) ? instance : null;
        }

        public static Boolean ContainsService<T>()
        {
            return Services.ContainsKey(typeof(T));
        }

    }
}
