/*
 * Editor kinds for property-grid values, one member each. No member has an explicit number, so
 * each takes its position, from 0 (Input) to 31 (ConnectionName). Data contract serialization
 * writes the member name, so renaming a member breaks stored or exchanged data, while any code
 * that keeps the integer depends on declaration order.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EPropertyGridEditorType
    {
        [EnumMember]
        Input,

        [EnumMember]
        Combo,

        [EnumMember]
        Collection,

        [EnumMember]
        Check,

        [EnumMember]
        Int,

        [EnumMember]
        Float,

        [EnumMember]
        Interval,

        [EnumMember]
        DateTime,

        [EnumMember]
        DateTimeInterval,

        [EnumMember]
        Color,

        [EnumMember]
        MultyCheck,

        [EnumMember]
        MultyCheckFlags,

        [EnumMember]
        Locales,

        [EnumMember]
        ReadonlyDescriptors,

        [EnumMember]
        Text,

        [EnumMember]
        DocumentsField,

        [EnumMember]
        MenuItem,

        [EnumMember]
        CollectionReadonly,

        [EnumMember]
        ProjectTheme,

        [EnumMember]
        FieldsMask,

        [EnumMember]
        Style,

        [EnumMember]
        List,

        [EnumMember]
        ListOfNames,

        [EnumMember]
        StringCollectionEditor,

        [EnumMember]
        StylesStyleNameEditor,

        [EnumMember]
        IxbeDorColorPicker,

        [EnumMember]
        ColorPicker,

        [EnumMember]
        FormattedTextBox,

        [EnumMember]
        DropDownEdit,

        [EnumMember]
        DocumentReference,

        [EnumMember]
        DisplayTimeFrame,

        /// <summary>
        /// Add new members at the end. Inserting one earlier, e.g. before Color, would move Color
        /// from 9 to 10 and shift every later integer by one.
        /// </summary>
        [EnumMember]
        ConnectionName
    }
}
