/*
 * Defines the view document: a serializable container of child components with a lock flag, a
 * current appearance and an array of appearances for other layouts. The children collection sets
 * each inserted component's parent to the owning view, including the record component attached to
 * a Component. The view forwards reference gathering and pre-save updates to every child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Builders;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using Newtonsoft.Json;
using Component = IxbeDor.Insight.DataDefs.Components.Component;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DisplayName("View")]
    [DocumentSerialization(DocumentSerializationEngine.Xml
        , Category = "View", TypeForSerialization = typeof(ViewComponent), DocumentBuilder = typeof(ViewComponentBuilder), DocumentType = EDocumentType.View)]
    [DataContract]
    public class ViewComponent : DocumentBase
    {
        /// <summary>
        /// Always bound to this view, so components inserted into it get this view as parent.
        /// </summary>
        private ViewChildren _children;
        private bool _locked;
        private ViewAppearance _appearance = new ViewAppearance();
        private string _displayName = string.Empty;

        public ViewComponent()
        {
            _children = new ViewChildren(this);
        }

        [DisplayName("Children")]
        [DataMember]
        public ViewChildren Children
        {
            get { return _children; }
            // The assigned collection is not kept. Its items are copied into a new collection
            // bound to this view, so assigned or deserialized children get their parent set.
            set
            {
                _children = new ViewChildren(this);
                _children.AddRange(value);
            }
        }

        [DisplayName("Locked")]
        [DataMember]
        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        [DataMember]
        [HideLevel]
        [DisplayName("Appearance")]
        public ViewAppearance Appearance
        {
            get { return _appearance; }
            set { _appearance = value; }
        }

        /// <summary>
        /// The default layout reference has the empty id and the name "Default".
        /// </summary>
        private InsightObjectReference<ViewLayout> _activeLayout = new InsightObjectReference<ViewLayout>(Guid.Empty, "Default");
        private ViewAppearance[] _appearances = new ViewAppearance[0];

        /// <summary>
        /// The layout the view is shown in; the default layout has the empty id.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public InsightObjectReference<ViewLayout> ActiveLayout
        {
            get { return _activeLayout; }
            // Null resets to the default reference, so the getter never returns null.
            set { _activeLayout = value ?? new InsightObjectReference<ViewLayout>(Guid.Empty, "Default"); }
        }

        /// <summary>
        /// Appearances of the view in the other layouts (each names its layout).
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public ViewAppearance[] Appearances
        {
            get { return _appearances; }
            // Null becomes an empty array, so callers can enumerate without a null check.
            set { _appearances = value ?? new ViewAppearance[0]; }
        }

        [XmlIgnore]
        [JsonConverter(typeof(JsonTextLocalizationConverter))]
        [DataMember]
        public string DisplayName
        {
            // Falls back to Name when the display name is null or empty.
            get { return string.IsNullOrEmpty(_displayName)? Name : _displayName; }
            set { _displayName = value;} 
        }

        /// <summary>
        /// Concatenates each child's references in child order; duplicates across children are
        /// kept.
        /// </summary>
        public List<DocumentReferenceInfo> GetReferences()
        {
            List<DocumentReferenceInfo> documents = new List<DocumentReferenceInfo>();

            //references mostly to metric in component
            foreach (var component in Children)
            {
                documents.AddRange(component.GetReferences());
            }

            return documents;
        }

        /// <summary>
        /// Only delegates to each child; the view itself changes nothing before saving.
        /// </summary>
        public void UpdateBeforeSave()
        {
            foreach (BaseComponent component in Children)
            {
                component.UpdateBeforeSave();
            }
        }
    }

    [CollectionDataContract]
    public class ViewChildren : Collection<BaseComponent>
    {
        /// <summary>
        /// Null when built by the parameterless constructor, so items inserted then get a null
        /// parent.
        /// </summary>
        private readonly ViewComponent _viewComponent;

        //only for serialaziation
        public ViewChildren()
        {
        }

        public ViewChildren(ViewComponent viewComponent)
        {
            _viewComponent = viewComponent;
        }

        /// <summary>
        /// Add and Insert reach this override. Replacing an item through the indexer goes through
        /// SetItem instead and does not run this code.
        /// </summary>
        protected override void InsertItem(int index, BaseComponent item)
        {
            base.InsertItem(index, item);
            // A component's record component is parented to the view, not to the component that
            // holds it.
            item.ParentComponent = _viewComponent;
            Component component = item as Component;
            if (component != null && component.RecordComponent != null)
            {
                component.RecordComponent.ParentComponent = _viewComponent;
            }
        }
    }
}
