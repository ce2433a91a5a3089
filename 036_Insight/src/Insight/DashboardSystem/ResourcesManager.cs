/*
 * Builds the client-side resource script and typed resource objects from the JSON files that
 * ResourcesFileProvider lists for a locale. The files of every group are parsed and merged per
 * resource file type. GetResource fills a three-slot script template with the merged strings,
 * enums and properties objects. It returns the script together with the source paths. GetResources
 * returns one named section, or maps it onto a class. The locale helpers treat "en-us" as the
 * default and add it to the choices SelectLocale offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Insight.DashboardSystem
{
    /*
	Server side functionality:
	- class that generates Resources.js based on resources defined in appropriate locale files
        */

    public class ResourcesManager
    {

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ResourcesManager));

        /// <summary>
        /// The camel-case resolver turns a type name into its section key and is used for mapping.
        /// Because nulls are ignored, a null in the JSON leaves the field's initial text in place.
        /// </summary>
        private static readonly CamelCasePropertyNamesContractResolver PropertyNameResolver = new CamelCasePropertyNamesContractResolver();

        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = PropertyNameResolver
        };

        private readonly ResourcesFileProvider provider;
        /// <summary>
        /// The set ignores case, so "EN-GB" and "en-gb" count as the same supported locale.
        /// </summary>
        private readonly HashSet<string> supportedLocales;

        public ResourcesManager(string resourcesRoot)
        {
            provider = new ResourcesFileProvider(resourcesRoot);
            supportedLocales = provider.GetSupportedLocales().ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<string> SupportedLocales
        {
            get { return supportedLocales; }
        }

        /// <summary>
        /// The order matches template slots {0}, {1} and {2}: strings, then enumEx, then
        /// propertyGridTypes.
        /// </summary>
        private static readonly EResourceFileType[] FormatOrders = new[]
        {
            EResourceFileType.Strings,
            EResourceFileType.Enums,
            EResourceFileType.Properties
        };

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ResourcesManager));
        /// <summary>
        /// Doubled braces are string.Format escapes that produce literal empty objects; the first
        /// two lines create the enclosing objects only when they are absent.
        /// </summary>
        private const string ResourceFileTemplate =
@"
if (window.com === undefined) com = {{}};
if (com.ixbedor === undefined) com.ixbedor = {{}};
com.ixbedor.strings = {0};
com.ixbedor.strings.enumEx = {1};
com.ixbedor.strings.propertyGridTypes = {2};
";

        /// <summary>
        /// Merges all files for the locale on every call and takes the merged object for fileType.
        /// A type with no files makes the dictionary lookup throw, and a missing resName makes
        /// Property return null. Either failure is logged and rethrown.
        /// </summary>
        public JObject GetResources(string resName, string locale, EResourceFileType fileType)
        {
            try
            {
                var resourcesFileGroups = provider.GetGroup(locale);
                var allResources = MergeFiles(resourcesFileGroups);
                var result = allResources[fileType];

                return (JObject)result.Property(resName).Value;
            }
            catch (Exception e)
            {
                LogError(resName, e);
                throw;
            }
        }

        public T GetResources<T>(string locale, EResourceFileType fileType = EResourceFileType.Strings)
        {
            // Example: T = ErrorControl resolves to the section key "errorControl".
            var name = PropertyNameResolver.GetResolvedPropertyName(typeof(T).Name);
            var resources = GetResources(name, locale, fileType);

            // ToObject creates a new T, so field initializers run first and keys absent from the
            // JSON keep their default texts.
            return resources.ToObject<T>(JsonSerializer.Create(SerializerSettings));
        }

        public bool IsDefaultLocale(string locale)
        {
            // The comparison against "en-us" is exact string equality.
            return locale.IfNullOrWhiteSpace("en-us") == "en-us";
        }

        public bool IsSupportedLocale(string locale)
        {
            return IsDefaultLocale(locale) || supportedLocales.Contains(locale);
        }

        public string SelectLocale(IEnumerable<string> locales)
        {
            // "en-us" is added so it is always a candidate, even when no locale files list it; a
            // null choice also falls back to it.
            var localeList = supportedLocales.ToList();
            localeList.Add("en-us");
            var localeCollection = new LocaleCollection(localeList);
            return localeCollection.GetUserLocale(locales) ?? "en-us";
        }

        private void LogError(string resName, Exception e)
        {
            if (Logger.IsErrorEnabled) Logger.Error("Can't read resource for type '{0}'".FormatInvariant(resName), e);
        }

        public ResourceFile GetResource(string locale)
        {
            var files = provider.GetGroup(locale);

            var content = BuildResourceFileText(files);
            // Group items' values are file paths; flattened in group order, they become the cache
            // dependencies that ResourceFileHttpHandler sets.
            var filesPaths = files.SelectMany(g => g.Group.Select(ig => ig.Value)).ToArray();

            return new ResourceFile(content, filesPaths);
        }

        private string BuildResourceFileText(ResourceFileGroup[] files)
        {
            var objects = MergeFiles(files);

            // A file type with no files yields an empty string, which would leave
            // "com.ixbedor.strings = ;" in the output.
            var contents = FormatOrders
                .Select(type => objects.ContainsKey(type) 
                    ? objects[type].ToString(Formatting.Indented) 
                    : "")
                .ToArray();

            // The three JSON texts fill {0}, {1} and {2} in FormatOrders order.
            return string.Format(ResourceFileTemplate, contents);
        }

        /// <summary>
        /// The first file of each type becomes the base object, and later files are merged into it
        /// with JObject.Merge. Later simple values win and nested objects merge. Example:
        /// {"a":"x","b":"y"} then {"a":"z"} gives {"a":"z","b":"y"}.
        /// </summary>
        private Dictionary<EResourceFileType, JObject> MergeFiles(ResourceFileGroup[] resourceFiles)
        {
            // This serializer has default settings, without the camel-case resolver, so keys keep
            // the spelling used in the files.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings());
            var result = new Dictionary<EResourceFileType, JObject>();

            foreach (var resourceFile in resourceFiles)
            {
                foreach (var file in resourceFile.Group)
                {
                    var json = ParseJson(serializer, file.Value);
                    if (!result.ContainsKey(file.Key)) result[file.Key] = json;
                    else
                        result[file.Key].Merge(json);
                }
            }
            return result;
        }

        /// <summary>
        /// An unreadable or malformed file, a top-level value that is not an object, or a file
        /// holding null becomes an empty object. One bad file therefore does not stop the build.
        /// </summary>
        private JObject ParseJson(JsonSerializer serializer, string file)
        {
            try
            {
                using (var sr = new StreamReader(file))
                using (var reader = new JsonTextReader(sr))
                    return (JObject)serializer.Deserialize(reader) ?? new JObject();
            }
            catch (Exception e)
            {
                Logger.Error("Can`t deserialize JSON", e);
                return new JObject();
            }
        }
    }


    /// <summary>
    /// Carries the generated script text and the source file paths it was built from.
    /// </summary>
    public class ResourceFile
    {
        public ResourceFile(string text, string[] files)
        {
            Files = files;
            Text = text;
        }

        public string[] Files { get; private set; }

        public string Text { get; private set; }
    }


}
