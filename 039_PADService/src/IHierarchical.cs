/*
 * Gives an item a string Id and the Id of its parent.
 */
namespace PADService
{
    interface IHierarchical
    {
        string Id { get; set; }
        string ParentId { get; set; }
    }
}
