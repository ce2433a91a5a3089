/*
 * Contract for an object that holds Field2 values and links to a previous container. It carries
 * touched and rejected flags and can check whether a Field was received in this session.
 */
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
}
