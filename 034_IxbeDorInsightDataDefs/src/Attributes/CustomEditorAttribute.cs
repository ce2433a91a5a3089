using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Names the property grid editor a property is edited with, the kind of grid item it shows
    /// as, and optional editor arguments (e.g. the style types it lists).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class CustomEditorAttribute : Attribute
    {
        public CustomEditorAttribute(EPropertyGridEditorType editorType)
        {
            EditorType = editorType;
            Arguments = new string[0];
        }

        public CustomEditorAttribute(EPropertyGridEditorType editorType, EPropertyGridItemType itemType)
            : this(editorType)
        {
            ItemType = itemType;
        }

        public CustomEditorAttribute(EPropertyGridEditorType editorType, params string[] arguments)
        {
            EditorType = editorType;
            Arguments = arguments ?? new string[0];
        }

        public EPropertyGridEditorType EditorType { get; }

        public EPropertyGridItemType ItemType { get; }

        public string[] Arguments { get; }
    }
}
