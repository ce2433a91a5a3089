/*
 * Declares settable string Id and ParentId properties for parent-linked items.
 */
namespace PADService
{
    internal interface IHierarchical
    {
        string Id { get; set; }
        string ParentId { get; set; }
    }
}
