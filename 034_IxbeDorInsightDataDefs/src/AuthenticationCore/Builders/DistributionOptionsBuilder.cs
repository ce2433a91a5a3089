/*
 * The alert and report distribution lists of DistributionOptions are held as flags on each
 * ProjectDefinition. On load the lists are rebuilt from those flags, and on save the flags of
 * every project are rewritten from the lists. FillReferences and UpdateReferences register and
 * remap the project ids in both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class DistributionOptionsBuilder : BaseInsightObjectBuilder<DistributionOptions>
    {
        protected override void InternalAfterDeserialize(DistributionOptions typedDocument, IDocumentStorage storage)
        {
            // Each project with DistributeAlerts or DistributeReports set is appended to the
            // matching list; a project with both flags goes into both lists.
            foreach (ProjectDefinition p in storage.GetAllDocuments<ProjectDefinition>())
            {
                if (p.DistributeAlerts)
                {
                    typedDocument.AlertsDistributionProjects.Add(p.Id);
                }
                if (p.DistributeReports)
                {
                    typedDocument.ReportsDistributionProjects.Add(p.Id);
                }
            }
        }

        protected override void InternalBeforeSave(DistributionOptions document, IDocumentStorage storage, User user, StorageContext context)
        {
            // ToDictionary throws if two stored projects share an Id.
            Dictionary<Guid, ProjectDefinition> projects = storage.GetAllDocuments<ProjectDefinition>().ToDictionary(p => p.Id);
            // Every project is reset first, so a project missing from a list ends with that flag
            // false. Example: with projects A and B and an alerts list of [A], A gets
            // DistributeAlerts true and B gets both flags false.
            foreach (ProjectDefinition p in projects.Values)
            {
                p.DistributeAlerts = false;
                p.DistributeReports = false;
            }

            UpdateDistributionProjects(projects, document.AlertsDistributionProjects, true);
            UpdateDistributionProjects(projects, document.ReportsDistributionProjects, false);

            // Every project is saved, changed or not. IsSimpleChanges makes the project builder
            // leave LastChangedTime alone and reset the flag during that save.
            foreach (ProjectDefinition p in projects.Values)
            {
                p.IsSimpleChanges = true;
                storage.SaveDocument(p, user);
            }
        }

        /// <summary>
        /// Sets one flag on each listed project; ids with no stored project are skipped, and a
        /// repeated id only sets the flag again.
        /// </summary>
        private static void UpdateDistributionProjects(Dictionary<Guid, ProjectDefinition> projects, IEnumerable<Guid> projectIds, bool alertDistribution)
        {
            foreach (Guid id in projectIds)
            {
                ProjectDefinition p;
                if (!projects.TryGetValue(id, out p))
                {
                    continue;
                }

                if (alertDistribution)
                {
                    p.DistributeAlerts = true;
                }
                else
                {
                    p.DistributeReports = true;
                }
            }
        }

        public override void FillReferences(DistributionOptions options, ReferenceResolver referenceResolver)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.FillReferences(options, referenceResolver);
            // A project listed for both alerts and reports is registered twice, once per list.
            foreach (Guid projectId in options.AlertsDistributionProjects)
            {
                referenceResolver.AddReference<ProjectDefinition>(projectId);
            }
            foreach (Guid projectId in options.ReportsDistributionProjects)
            {
                referenceResolver.AddReference<ProjectDefinition>(projectId);
            }
        }

        public override void UpdateReferences(DistributionOptions options, ReferenceResolver referenceResolver)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.UpdateReferences(options, referenceResolver);
            // Ids are rewritten in place by index, so list order and length stay the same.
            for (int index = 0; index < options.AlertsDistributionProjects.Count; index++)
            {
                Guid projectId = options.AlertsDistributionProjects[index];
                options.AlertsDistributionProjects[index] = referenceResolver.GetProjectReferenceId(projectId);
            }
            for (int index = 0; index < options.ReportsDistributionProjects.Count; index++)
            {
                Guid projectId = options.ReportsDistributionProjects[index];
                options.ReportsDistributionProjects[index] = referenceResolver.GetProjectReferenceId(projectId);
            }
        }
    }
}
