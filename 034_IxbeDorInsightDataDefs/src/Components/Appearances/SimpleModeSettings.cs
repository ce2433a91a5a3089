/*
 * Groups the menu settings a driver uses in simple mode, item style names and an orientation, as
 * serializable data members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Serializable]
    public class SimpleModeSettings
    {
        private MenuStyle _menuItemsStyle = new MenuStyle();

        /// <summary>
        /// Styles of the menu items; never null.
        /// </summary>
        [DataMember]
        public MenuStyle MenuItemsStyle
        {
            // If the field was set to null, reading it stores and returns a fresh MenuStyle with
            // no style names set.
            get { return _menuItemsStyle ?? (_menuItemsStyle = new MenuStyle()); }
            set { _menuItemsStyle = value; }
        }

        [DataMember]
        public ESingleSelectionMenuOrientation MenuOrientation { get; set; }
    }
}
