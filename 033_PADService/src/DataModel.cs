/*
 * Declares two contracts: IFieldContainer, for holders of Field2 values with a Previous container
 * and touched, rejected and received checks, and IHierarchical, for items linked by Id and
 * ParentId.
 */
using PADService;

namespace PADService
{
    public interface IFieldContainer
    {
        System.Collections.Generic.ICollection<Field2> GetFields();
        Field2 GetField(Field2 field);
        void AddField(Field2 field);
        void SetChangedFields(Field2[] changedFields);
        IFieldContainer Previous { get; }
        bool GetHasEverBeenTouched();
        void SetHasEverBeenTouched(bool value);
        bool GetHasBeenTouched();
        bool GetHasBeenRejected();
        bool HasBeenReceivedInThisSession(Field field);
    }

    internal interface IHierarchical
    {
        string Id { get; set; }
        string ParentId { get; set; }
    }
}
