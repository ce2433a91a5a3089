/*
 * Supplies the storage hooks for view components. References come from the component's own
 * GetReferences. Saving fills in a missing owner before the component updates itself. Indexing
 * serializes the component to JSON through a collecting localization context and indexes every
 * string that context receives; the JSON text itself is discarded.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Components.Builders
{
    class ViewComponentBuilder : DocumentBuilderBase<ViewComponent>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ViewComponent document, IDocumentStorage storage)
        {
            return document.GetReferences();
        }

        protected override void InternalBeforeSave(ViewComponent document, IDocumentStorage storage, User user)
        {
            // The base hook goes on to the overload taking a StorageContext, so that work runs
            // before the owner is set.
            base.InternalBeforeSave(document, storage, user);
            if (string.IsNullOrEmpty(document.OwnerId))
            {
                document.OwnerId = user.ID;
            }
            document.UpdateBeforeSave();
        }

        protected override List<IndexObject> InternalGetIndex(ViewComponent document, System.Guid projectId, string projectName)
        {
            var index = base.InternalGetIndex(document, projectId, projectName);

            var context = new Context();
            var settings = Common.JsonConverters.SerializerSettings.JsonSerializerSettings();
            // Keeps the current State but swaps in the collector, so any converter that reads the
            // context and calls TranslateText or TranslateHtml records its string.
            settings.Context = new System.Runtime.Serialization.StreamingContext(settings.Context.State, context);

            Newtonsoft.Json.JsonConvert.SerializeObject(document, settings);

            // Each collected key becomes one extra entry with the same project, document and
            // category. Keys already in the base list are not removed, so a term can appear twice.
            index.AddRange(context.Index.Select(s => new IndexObject(projectId, projectName, document.Id, document.Name, s, DocumentHandler.GetAccessInfo(document.GetType()).Category)));

            return index;
        }
        private class Context : ILocalizationContext
        {
            public bool Html { get { return false; } }

            public string TranslateText(string key)
            { 
                // Null and empty keys are skipped. The key is returned unchanged, so collecting
                // leaves the serialized text as it was.
                if (!_index.Contains(key) && !string.IsNullOrEmpty(key))
                {
                    _index.Add(key);
                }
                return key;
            }

            public HashSet<string> Index
            {
                get
                {
                    return _index;
                }
            }
            private HashSet<string> _index = new HashSet<string>();

            public string TranslateHtml(string html)
            {
                return TranslateText(html);
            }
        }
    }
}
