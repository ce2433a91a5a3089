/*
 * Brings stored bookmark snapshot documents up to the current format inside one retried
 * transaction. Update reads the last applied version property and loads every non-empty
 * BookmarkSnapshot container. It passes the whole list through each qualifying method of the given
 * script object in ascending source-version order, and each step receives the list the previous
 * step returned. Save then deletes or rewrites the containers, and the version property is set to
 * where the chain ended, all before the commit.
 */
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using IxbeDor.Insight.DataBaseManager;
using log4net;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
    using IxbeDor.Insight.DBCore;

    public class BookmarkSnapshotUpdater
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BookmarkSnapshotUpdater));
        private const string RootViewElementName = "RootView";
        private const string BookmarkSnapshotVersionPropertyName = "BookmarkSnapshotVersion";

        /// <summary>
        /// Collects methods whose source version is at or above fromVersion and which cover the
        /// "View" category, sorted by ascending source version.
        /// </summary>
        private static List<DBVersionDescriptor> GetMethods(object xmlUpdateScript, Version fromVersion)
        {
            List<DBVersionDescriptor> methodList = new List<DBVersionDescriptor>();
            // sourceVersions runs parallel to methodList, index for index, so the parsed version
            // of each descriptor is still available for sorting at the end.
            List<Version> sourceVersions = new List<Version>();
            var members = xmlUpdateScript.GetType().GetMethods();
            foreach (MemberInfo member in members)
            {
                var attributes = member.GetCustomAttributes(typeof(XMLUpdateScriptAttribute), true);
                // A method carrying several XMLUpdateScriptAttribute instances yields one
                // descriptor for each qualifying attribute.
                foreach (XMLUpdateScriptAttribute attribute in attributes)
                {
                    Version version;
                    if (Version.TryParse(attribute.SourceVersion, out version) && version >= fromVersion)
                    {
                        var info = new DBVersionDescriptor(attribute.SourceVersion, attribute.DestinationVersion, member as MethodInfo, xmlUpdateScript);
                        var updateAttribute = member.GetCustomAttributes(typeof(XmlUpdate), true).FirstOrDefault() as XmlUpdate;
                        // Methods without an XmlUpdate attribute, or whose categories lack View,
                        // are dropped even when their version qualifies.
                        if (updateAttribute != null && updateAttribute.DocumentCategories.Contains("View"))
                        {
                            info.Categories = updateAttribute.DocumentCategories;
                            methodList.Add(info);
                            sourceVersions.Add(version);
                        }
                    }
                }
            }
            // Sorting by parsed Version rather than by string keeps 6.10 after 6.9. OrderBy is
            // stable, so equal versions keep the order in which they were collected.
            return methodList.Select((m, i) => new { Method = m, Version = sourceVersions[i] })
                .OrderBy(x => x.Version).Select(x => x.Method).ToList();
        }

        public static string Update(object xmlUpdateScript, ConnectionInformation adminInfo)
        {
            string lastVersion = "";
            using (var connection = ConnectionManager.GetDBConnection(adminInfo))
            {
                SqlQueryExecutor.Retry(adminInfo, (transaction) =>
                {
                    // The property is read as the delegate's first step, so each run of the
                    // delegate starts from the stored version and not from a value left by an
                    // earlier run.
                    lastVersion = PropertyManager.GetProperty(BookmarkSnapshotVersionPropertyName, adminInfo, transaction);
                    if (string.IsNullOrEmpty(lastVersion))
                    {
                        // With no stored version, the chain starts from this fixed version.
                        lastVersion = "6.0.0.778";
                    }

                    // Containers with null or empty XML never reach the scripts, so Save neither
                    // deletes nor rewrites them.
                    var containers = Load(adminInfo, transaction).Where(c => !string.IsNullOrEmpty(c.XML)).ToList();
                    // new Version throws if the stored property is not a parsable version string.
                    foreach (DBVersionDescriptor descriptior in GetMethods(xmlUpdateScript, new Version(lastVersion)))
                    {
                        // Each script must return a List<XMLContainer>, or the cast throws. The
                        // returned list replaces the working set for the next step.
                        containers = (List<XMLContainer>)descriptior.UpdateScript.Invoke(descriptior.Instance, new object[] { containers });
                        lastVersion = descriptior.DestinationVersion;
                    }

                    Save(adminInfo, transaction, containers);

                    // The stored version is the destination of the last step that ran.
                    PropertyManager.SetProperty(BookmarkSnapshotVersionPropertyName, lastVersion, adminInfo, transaction);
                    transaction.Commit();
                }, connection);
            }
            // This is the stored or fallback version when no step matched, otherwise the
            // destination of the last step.
            return lastVersion;
        }

        private static List<XMLContainer> Load(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            using (var repository = new DBRepositoryWraper(connectionInformation, transaction))
            {
                return repository.GetContainers("BookmarkSnapshot").Select(cont => new XMLContainer(cont, RootViewElementName)).ToList();
            }
        }

        private static void Save(ConnectionInformation connectionInformation, IDbTransaction transaction, List<XMLContainer> containers)
        {
            using (var repository = new DBRepositoryWraper(connectionInformation, transaction))
            {
                // Removals are issued before saves, through the same repository and transaction.
                foreach (var container in containers.Where(c => c.NeedRemove))
                {
                    repository.DeleteDocument(container.Container);
                }
                foreach (var container in containers.Where(c => !c.NeedRemove))
                {
                    repository.SaveDocument(container.Container);
                }
            }
        }
    }
}
