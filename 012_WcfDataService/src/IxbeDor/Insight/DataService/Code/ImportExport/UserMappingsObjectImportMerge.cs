/*
 * Merges user mapping documents on import, combining existing and imported mappings key by key and
 * then project by project, with imported entries winning unless they are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    internal sealed class UserMappingsObjectImportMerge : IImportMerge
    {
        public EImportMergeType GetMergeType(IIdentifiable importedDoc)
        {
            return EImportMergeType.Merge;
        }

        /// <summary>
        /// With no original the import is taken as is. The combined dictionary starts from the
        /// original's keys, and imported keys missing there are added with their lists unchanged.
        /// The result goes into a deep clone of the original so its other data is kept.
        /// </summary>
        public IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
        {
            if (importedDoc == null) throw new ArgumentNullException(nameof(importedDoc));
            if (originalDoc == null) return importedDoc;

            var importedMappings = (UserMappingsObject)importedDoc;
            var originalMappings = (UserMappingsObject)originalDoc;
            var result = new Dictionary<string, List<UserMapping>>(originalMappings.Mappings);
            foreach (var mapping in importedMappings.Mappings)
            {
                List<UserMapping> userMappings;
                var resultMappings = result.TryGetValue(mapping.Key, out userMappings)
                        ? MergeMappings(userMappings, mapping.Value)
                        : mapping.Value;
                result[mapping.Key] = resultMappings;
            }
            var merged = originalMappings.DeepClone();
            merged.Mappings.Clear();
            merged.Mappings.Add(result);
            return merged;
        }

        private List<UserMapping> MergeMappings(List<UserMapping> existing, List<UserMapping> importing)
        {
            if (existing == null) throw new ArgumentNullException(nameof(existing));
            if (importing == null) throw new ArgumentNullException(nameof(importing));

            // ToDictionary throws if either list holds two mappings with the same ProjectId.
            var existingDictionary = existing.ToDictionary(item => item.ProjectId, item => item);
            var importingDictionary = importing.ToDictionary(item => item.ProjectId, item => item);
            // Output is ordered by ProjectId. Example: existing {1:A, 2:B} and importing {2:B2,
            // 3:empty} give [1:A, 2:B2]; project 3 is dropped because its import is empty and
            // nothing exists to keep.
            var projectIds = existingDictionary.Keys.Concat(importingDictionary.Keys).Distinct().OrderBy(item => item).ToList();
            var result = new List<UserMapping>();
            foreach (var projectId in projectIds)
            {
                UserMapping importing1;
                if (importingDictionary.TryGetValue(projectId, out importing1) && !importing1.IsEmpty)
                {
                    result.Add(importing1);
                }
                else
                {
                    UserMapping existing1;
                    if (existingDictionary.TryGetValue(projectId, out existing1))
                    {
                        result.Add(existing1);
                    }
                }
            }
            return result;
        }
        
    }
}
