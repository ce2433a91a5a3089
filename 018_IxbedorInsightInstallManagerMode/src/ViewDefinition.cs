/*
 * Describes one view entry by name, status text, path and whether it may be deleted. It is filled
 * through the constructor, and WebDirContext keeps these entries in its Views collection.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class ViewDefinition
    {
        public ViewDefinition(string viewName, string viewStatus, string viewPath, bool canDelete)
        {
            this.ViewName = viewName;
            this.ViewStatus = viewStatus;
            this.ViewPath = viewPath;
            this.CanDelete = canDelete;
        }
        
        public string ViewName { get; set; }
        
        public string ViewStatus { get; set; }
        
        public string ViewPath { get; set; }
        
        public bool CanDelete { get; set; }
    }
}
