using System;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Where a component sits in the project, written as "viewPath::ComponentName" (the form the
    /// test e-mails show).
    /// </summary>
    public static class ComponentPathExtensions
    {
        /// <summary>
        /// Empty when the component has no view or the view is not in the storage.
        /// </summary>
        public static string GetComponentPath(this BaseComponent component, IReadDocumentStorage storage)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));
            if (component.ParentId == Guid.Empty)
                return string.Empty;
            string viewPath = storage.GetDocumentPath(component.ParentId);
            return string.IsNullOrEmpty(viewPath) ? string.Empty : $"{viewPath}::{component.Name}";
        }
    }
}
