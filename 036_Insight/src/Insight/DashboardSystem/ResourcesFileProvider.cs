/*
 * Locates localized JSON resource files under a root folder, which must exist when the provider is
 * constructed. A locale folder is one holding all three known file names. GetSupportedLocales
 * lists such folders except dnt. GetGroup returns one map from resource type to file path for each
 * of the root, the requested locale folder and the dnt folder that exists. ResourceFileGroup wraps
 * one such map, and UnsuportedLocaleException carries only a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

namespace Insight.DashboardSystem
{
    public class UnsuportedLocaleException : ApplicationException
    {
        public UnsuportedLocaleException(string message) : base(message)
        {
        }
    }

    public class ResourceFileGroup
    {
        public Dictionary<EResourceFileType, string> Group { get; set; }

        public ResourceFileGroup(Dictionary<EResourceFileType, string> group)
        {
            Group = group;
        }
    }

    public class ResourcesFileProvider
    {
        private static readonly StringComparer Comparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// The three files every folder must hold, matched case-insensitively and mapped to their
        /// resource type.
        /// </summary>
        private static readonly Dictionary<string, EResourceFileType> FileNames = new Dictionary<string, EResourceFileType>(Comparer)
        {
            {"Resources.json", EResourceFileType.Strings},
            {"Resources.enums.json", EResourceFileType.Enums},
            {"Resources.properties.json", EResourceFileType.Properties},
        };

        private readonly string rootPath;

        public ResourcesFileProvider(string rootPath)
        {
            if (!Directory.Exists(rootPath))
                throw new ApplicationException(string.Format("Can't create ResourcesFileProvider rootPath('{0}' not exists)",
                    rootPath));
            
            this.rootPath = rootPath;
        }

        public IReadOnlyList<string> GetSupportedLocales()
        {
            var directoryInfo = new DirectoryInfo(rootPath);
            // A subfolder counts as a locale when it contains all three file names. The dnt folder
            // is excluded even when complete.
            var result = directoryInfo.GetDirectories()
                .Where(di => di.GetFiles().Count(fi => FileNames.ContainsKey(fi.Name)) == FileNames.Count)
                .Select(di => di.Name)
                .Where(locale => !Comparer.Equals(locale, "dnt"));

            return result.ToReadOnlyList();
        }

        public ResourceFileGroup[] GetGroup(string locale)
        {
            // One group per existing folder, in the order root, locale, dnt.
            var files = GetLocaleDirs(locale).Select(GetLocaleFiles);
            return files.Select(f => new ResourceFileGroup(f)).ToArray();
        }

        private Dictionary<EResourceFileType, string> GetLocaleFiles(string path)
        {
            var files = FileNames.ToDictionary(f => f.Value, f => Path.Combine(path, f.Key));

            // All three files must exist in each folder, the root included; otherwise the whole
            // call throws and lists the missing entries.
            var notExist = files.Where(f => !File.Exists(f.Value)).ToList();
            if (notExist.Count > 0)
                throw new ApplicationException(string.Format("Resource files not exists [{0}]", string.Join(",", notExist)));
            
            return files;
        }

        private string[] GetLocaleDirs(string locale)
        {
            var localeRoot = Path.Combine(rootPath, locale);
            var dntRoot = Path.Combine(rootPath, "dnt");
            // Duplicates are removed case-insensitively, so a locale of dnt or an empty locale
            // does not yield a folder twice. Example: root res with locale fr gives res, res/fr
            // and res/dnt, minus any that do not exist.
            var directories = new[] {rootPath, localeRoot, dntRoot}
                .Distinct(Comparer)
                .Where(Directory.Exists)
                .ToArray();
            return directories;
        }
    }
}
