/*
 * Adds menu item styles and a menu orientation held on the entity driver appearance itself, beside
 * the inherited SimpleModeSettings, and reports EntityDriver as its component type.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Appearance of an entity driver: a driver whose menu settings are its own.
    /// </summary>
    [DataContract]
    [Serializable]
    public class EntityDriverAppearance : DriverAppearance
    {
        public override EComponentType ComponentType
        {
            get { return EComponentType.EntityDriver; }
        }

        private MenuStyle _menuItemsStyle = new MenuStyle();

        [DataMember]
        public MenuStyle MenuItemsStyle
        {
            // If the field is null, reading it stores and returns a new MenuStyle, so the getter
            // never returns null.
            get { return _menuItemsStyle ?? (_menuItemsStyle = new MenuStyle()); }
            set { _menuItemsStyle = value; }
        }

        [DataMember]
        public ESingleSelectionMenuOrientation MenuOrientation { get; set; }
    }
}
