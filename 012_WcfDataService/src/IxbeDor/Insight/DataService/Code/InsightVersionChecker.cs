/*
 * Decides whether the running version is allowed, reading a comma-separated list of supported
 * versions and a flag that allows newer versions, either from project settings in storage or from
 * export data. Both public overloads reduce to the private check. Unparseable entries are dropped,
 * and an empty list means Ok. Otherwise only entries with the current major, minor and build
 * numbers count. If none match, the flag chooses MajorUpgrade or NotSupported; if the highest
 * match is above the current version a fix pack is required, else the result is Ok.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ImportExport;

namespace IxbeDor.Insight.DataService.Code
{
	public static class InsightVersionChecker
	{
        public static InsightVersionCheckResult CheckVersion(IDocumentStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            var projectSettings = ProjectSettingsProvider.GetProjectSettings(storage);

            return CheckVersion(projectSettings.SupportedInsightVersions, projectSettings.SupportNewInsightVersions);
        }

        public static InsightVersionCheckResult CheckVersion(ProjectExportData exportData)
        {
            if (exportData == null)
            {
                throw new ArgumentNullException(nameof(exportData));
            }

            return CheckVersion(exportData.SupportedInsightVersions, exportData.SupportNewInsightVersions);
        }

        private static InsightVersionCheckResult CheckVersion(string supportedVersions, bool supportNewInsightVersions)
        {
            var versions = ParseVersions(supportedVersions);
            if (versions.Any())
            {
                var currentVersion = BAMConfiguration.GetVersion();
                var sameMajorMinorVersions = versions
                    .Where(version =>
                        version.Major == currentVersion.Major &&
                        version.Minor == currentVersion.Minor &&
                        version.Build == currentVersion.Build);
                // Max returns null for an empty sequence of Version, which is how the no-match
                // case below is detected.
                var maxVersion = sameMajorMinorVersions.Max();
                if (maxVersion == null)
                {
                    if (supportNewInsightVersions)
                    {
                        return new InsightVersionCheckResult
                        {
                            ResultType = InsightVersionCheckResultType.MajorUpgrade,
                            CurrentVersion = currentVersion.ToString()
                        };
                    }
                    return new InsightVersionCheckResult
                    {
                        ResultType = InsightVersionCheckResultType.NotSupported,
                        CurrentVersion = currentVersion.ToString()
                    };
                }

                if (currentVersion.CompareTo(maxVersion) < 0)
                {
                    return new InsightVersionCheckResult
                    {
                        ResultType = InsightVersionCheckResultType.FixPackRequired,
                        CurrentVersion = currentVersion.ToString(),
                        FixPackVersion = maxVersion.ToString()
                    };
                }
            }

            // Unlike the other outcomes, Ok carries no CurrentVersion.
            return new InsightVersionCheckResult { ResultType = InsightVersionCheckResultType.Ok };
        }

        private static ReadOnlyCollection<Version> ParseVersions(string versions)
        {
            if (string.IsNullOrEmpty(versions))
            {
                return Sequence.EmptyReadOnlyList<Version>();
            }

            return versions
                .Split(',')
                .Select(stringVersion => new { stringVersion, version = ParseVersion(stringVersion) })
                .Where(a => a.version != null)
                .Select(a => a.version)
                .ToReadOnlyList();
        }

        private static Version ParseVersion(string stringVersion)
        {
            Version version;
            // Strings Version cannot parse, such as "abc" or the single number "5", give null and
            // are filtered out by ParseVersions.
            return Version.TryParse(stringVersion, out version) ? version : null;
        }
    }
}
