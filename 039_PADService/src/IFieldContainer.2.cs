/*
 * Declares a container of Field2 items that also reports touched, ever-touched and rejected state,
 * and links to an earlier container through Previous.
 */
using System.Collections.Generic;

namespace PADService
{
    public interface IFieldContainer
    {
        ICollection<Field2> GetFields();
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
