/*
 * Decides how an imported execution plan is combined with the plan already stored. Plans without
 * the preserve flag replace the stored one outright, and flagged plans go through Merge. Merge
 * keeps the original document when a flagged import has no steps. Otherwise it returns the
 * imported plan carrying over the original plan's scheduling.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ImportExport;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    internal class ExecutionPlanImportMerge : IImportMerge
    {
        public EImportMergeType GetMergeType(IIdentifiable importedDoc)
        {
            // The cast throws InvalidCastException if the imported document does not implement
            // IPreserveOnImport.
            var preserveOnImport = (IPreserveOnImport)importedDoc;
            if (!preserveOnImport.PreserveOnImport)
            {
                return EImportMergeType.Override;
            }

            return EImportMergeType.Merge;
        }

        public IIdentifiable Merge(IIdentifiable importedDoc, IIdentifiable originalDoc)
        {
            var origExecutionPlan = (ExecutionPlan)originalDoc;
            var executionPlan = (ExecutionPlan)importedDoc;

            if (executionPlan.PreserveOnImport)
            {
                // A preserved import with no steps would wipe the stored steps, so the stored plan
                // is returned unchanged, e.g. 0 imported steps with an existing original gives
                // back the original.
                if (executionPlan.Steps.Count == 0 && originalDoc != null)
                {
                    return originalDoc;
                }
            }

            // preserve the original schedule document
            if (origExecutionPlan != null)
            {
                executionPlan.Scheduling = origExecutionPlan.Scheduling;
            }

            return executionPlan;
        }
    }
}
