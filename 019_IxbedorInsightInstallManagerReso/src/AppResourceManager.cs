/*
 * Looks up UI strings by key from resource sets embedded in the executing assembly and keeps every
 * answer in a cache. GetValue holds a shared lock and checks the cache first. On a miss it asks
 * the manager chosen by the ResourceManager property, and if that gives the not-found placeholder
 * it retries the en-US fallback manager. GetResourceValue turns a null result or an exception into
 * that placeholder. Setting CurrentCultureName empties the cache, so later lookups are resolved
 * again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using log4net;

namespace Ixbedor.Insight.InstallManager.Resources
{
    public class AppResourceManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (AppResourceManager));

        /// <summary>
        /// Single shared instance behind a private constructor, so every lookup, including all
        /// Resource properties, goes through this one cache.
        /// </summary>
        internal static readonly AppResourceManager Manager = new AppResourceManager();
        internal const string DEFAULT_CULTURE = "en-US";

        /// <summary>
        /// Handed back in place of a missing string; GetValue also compares against it to decide
        /// whether to try the fallback manager.
        /// </summary>
        private const string DEFAULT_VALUE = "(resource is not found!)";
        private readonly Assembly _assembly;
        private readonly ResourceManager _defaultResourceManager;
        /// <summary>
        /// Culture names whose resource set threw MissingManifestResourceException; for these the
        /// ResourceManager property returns the fallback instead of building a new manager.
        /// </summary>
        private readonly List<string> _invalidResourceNames = new List<string>();
        /// <summary>
        /// Maps a key to its resolved text, placeholder included, so a missing key is not looked up
        /// again until the cache is cleared.
        /// </summary>
        private readonly Dictionary<string, string> _resourceCache = new Dictionary<string, string>();
        private static readonly object _resourceCacheLockObject = new object();
        private string _currentCultureName = string.Empty;

        private AppResourceManager()
        {
            _assembly = Assembly.GetExecutingAssembly();
            // Fallback manager for en-US. The base name is built from the culture name, so an
            // embedded resource must be named exactly
            // "Ixbedor.Insight.InstallManager.Resources.Resources.<culture>", e.g.
            // "...Resources.en-US".
            _defaultResourceManager =
                new ResourceManager(
                    string.Format("Ixbedor.Insight.InstallManager.Resources.Resources.{0}", DEFAULT_CULTURE),
                    _assembly);
        }

        internal string GetValue(string key)
        {
            lock (_resourceCacheLockObject)
            {
                string value;
                // A miss is resolved once: current-culture manager first, then the en-US fallback.
                // Whatever comes back, even the placeholder, is stored.
                if (!_resourceCache.TryGetValue(key, out value))
                {
                    value = GetResourceValue(key, ResourceManager);
                    if (value == DEFAULT_VALUE)
                    {
                        value = GetResourceValue(key, _defaultResourceManager);
                    }
                    _resourceCache.Add(key, value);
                }
                return value;
            }
        }

        internal string CurrentCultureName
        {
            get { return _currentCultureName; }
            set
            {
                _currentCultureName = value;
                // Cached texts belong to the previous culture, so they are dropped.
                // GetCurrentCulture returns DEFAULT_CULTURE without reading this field.
                _resourceCache.Clear();
            }
        }

        private ResourceManager ResourceManager
        {
            get
            {
                var currentCulture = GetCurrentCulture();

                if (_invalidResourceNames.Contains(currentCulture))
                {
                    return _defaultResourceManager;
                }
                // Built anew on each cache miss. Since GetCurrentCulture returns DEFAULT_CULTURE,
                // the base name matches the fallback's.
                return new ResourceManager(
                    string.Format("Ixbedor.Insight.InstallManager.Resources.Resources.{0}",
                                  currentCulture), _assembly);
            }
        }

        private string GetResourceValue(string key, ResourceManager resourceManager)
        {
            try
            {
                string value = null;
                try
                {
                    value = resourceManager.GetString(key);
                    if (value != null)
                    {
                        return value;
                    }
                }
                catch (MissingManifestResourceException)
                {
                    _logger.Error("Resource manifest is not found.");
                    // Marks the culture so the ResourceManager property stops building managers
                    // for it.
                    _invalidResourceNames.Add(GetCurrentCulture());
                }

                if (value == null)
                    _logger.Error(string.Format("Could not find resource value of key: {0}.", key));
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Could not find resource value of key: {0}.", key), ex);
            }
            // Reached when GetString returned null (key absent) or threw; the caller gets the
            // placeholder rather than null.
            return DEFAULT_VALUE;
        }

        internal string GetCurrentCulture()
        {
            try
            {
                return DEFAULT_CULTURE;
            }
            catch (Exception ex)
            {
                _logger.Error("Could not load culture info from configuration file.", ex);
                return DEFAULT_CULTURE;
            }
        }
    }
}
