/*
 * Resolves project references in a UserMappingsObject, whose Mappings pair a string key with a
 * list of UserMapping entries. FillReferences reports each distinct non-empty project id across
 * all lists. UpdateReferences rebuilds every list in place, keeping only mappings whose project
 * resolves. IsViewer decides which keys also get a copy of their all-projects mappings for the
 * resolver's ImportedProject.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal sealed class UserMappingsObjectBuilder : BaseInsightObjectBuilder<UserMappingsObject>
    {
        /// <summary>
        /// Names of non-viewer applications; IsViewer treats any other name, including an unknown
        /// one, as a viewer, and the match is case-sensitive.
        /// </summary>
        private static HashSet<string> NotViewerApplications { get; } = new[]
        {
            "Studio",
            "Admin",
            "Themes", "DataLoad", "ImportExport"
        }.ToHashSet();

        public static bool IsViewer(string applicationName)
        {
            return !NotViewerApplications.Contains(applicationName);
        }

        public override void FillReferences(UserMappingsObject obj, ReferenceResolver referenceResolver)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException(nameof(referenceResolver));
            }
            base.FillReferences(obj, referenceResolver);

            // Here default is Guid.Empty, so mappings without a project add nothing; Distinct
            // keeps one reference per project across all lists.
            var projectIds = obj.Mappings
                .SelectMany(
                    mappings => mappings.Value,
                    (mappings, mapping) => new { mappings, mapping })
                .Where(a => a.mapping.ProjectId != default)
                .Select(a => a.mapping.ProjectId);
            foreach (var projectId in projectIds.Distinct())
            {
                referenceResolver.AddReference<ProjectDefinition>(projectId);
            }
        }

        public override void UpdateReferences(UserMappingsObject obj, ReferenceResolver referenceResolver)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException(nameof(referenceResolver));
            }
            base.UpdateReferences(obj, referenceResolver);

            var userRole = referenceResolver.ImportedProject;
            foreach (var (role, mappings) in obj.Mappings)
            {
                var resolvedMappings = new Dictionary<Guid, UserMapping>();
                foreach (var mapping in mappings)
                {
                    // All-projects mappings keep their ProjectId unresolved. Dictionary.Add throws
                    // ArgumentException if that key already exists, for example when one list
                    // holds two all-projects mappings with the same ProjectId.
                    if (mapping.IsAllProjectsMapping)
                    {
                        resolvedMappings.Add(mapping.ProjectId, mapping);
                        // For viewer keys, a clone bound to ImportedProject is added once; a later
                        // ordinary mapping that resolves to that project replaces the clone
                        // through the indexer.
                        if (IsViewer(role) && userRole != null && !resolvedMappings.ContainsKey(userRole.Id))
                        {
                            var cloneMapping = mapping.DeepClone();
                            cloneMapping.ProjectId = userRole.Id;
                            resolvedMappings.Add(cloneMapping.ProjectId, cloneMapping);
                        }
                    }
                    else
                    {
                        // A project that does not resolve yields Guid.Empty and its mapping is
                        // dropped; a kept mapping is updated in place.
                        var resolvedProjectId = referenceResolver.GetProjectReferenceId(mapping.ProjectId);
                        if (resolvedProjectId != default)
                        {
                            mapping.ProjectId = resolvedProjectId;
                            resolvedMappings[mapping.ProjectId] = mapping;
                        }
                    }
                }

                // The list held in Mappings is reused and only its contents change, so the
                // dictionary being iterated is never modified.
                mappings.Clear();
                mappings.AddRange(resolvedMappings.Values);
            }
        }
    }
}
