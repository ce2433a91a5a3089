/*
 * Runs per-component hooks around saving a dashboard snapshot. Before and after the base save
 * steps, it walks the direct children of the snapshot's root view and has each one update itself.
 * It reports no references from a snapshot to other documents.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public class DashboardSnapshotBuilder : DocumentBuilderBase<DashboardSnapshot>
    {
        protected override void InternalBeforeSave(DashboardSnapshot document, IDocumentStorage storage, User user, StorageContext context)
        {
            // The base step runs first, so the components update only after the shared pre-save
            // work is done. Only the root view's direct children are visited here.
            base.InternalBeforeSave(document, storage, user, context);
            foreach (BaseComponent component in document.RootView.Children)
            {
                component.UpdateBeforeSave();
            }
        }

        protected override void InternalAfterSave(DashboardSnapshot document, IDocumentStorage storage, User user)
        {
            base.InternalAfterSave(document, storage, user);
            foreach (BaseComponent component in document.RootView.Children)
            {
                component.UpdateAfterSave();
            }
        }

        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(DashboardSnapshot document, IDocumentStorage storage, StorageContext context)
        {
            // An iterator with an immediate yield break gives an empty sequence.
            yield break;
        }
    }
}
