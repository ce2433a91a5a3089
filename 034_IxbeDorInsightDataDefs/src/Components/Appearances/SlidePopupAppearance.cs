/*
 * Holds a slide pop-up window's width, height, title, style names and slide-effect switch as plain
 * data-contract properties. A new pop-up is 200 pixels wide and 0 high, and per the descriptions a
 * 0 in either dimension means full page size.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Appearances.Chart;
using IxbeDor.Insight.DataDefs.Components.ExtendedChart;

namespace IxbeDor.Insight.DataDefs.Components.Appearances;

[DataContract]
public class SlidePopupAppearance
{
    /// <summary>
    /// No [DefaultValue] attribute here, so 200 is known only from this initializer.
    /// </summary>
    [DataMember]
    [DisplayName("Width")]
    [Description(
        "Define the width of the slide pop-up window in pixels. A slide pop-up window opens to display a menu or filter panel and is typically used on mobile/tablet devices. If you set it to 0, the window takes the full browser page width.")]
    public int Width { get; set; } = 200;

    [DataMember]
    [DisplayName("Title style")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [Description("Select the style to use for the title in the slide pop-up window.")]
    public string TitleStyle { get; set; } = "Menu item style";

    /// <summary>
    /// The true initializer matches [DefaultValue(true)]. Without it a new object would start
    /// false, the CLR default, while tools would still treat true as the default.
    /// </summary>
    [DataMember]
    [DisplayName("Use slide effect")]
    [DefaultValue(true)]
    [Description(
        "Select this check box to enable a slide effect. In this case, the pop-up window appears or closes smoothly.")]
    public bool UseSlideEffect { get; set; } = true;

    /// <summary>
    /// Needs no initializer, since 0 is both the CLR default and the declared [DefaultValue].
    /// </summary>
    [DataMember]
    [DisplayName("Height")]
    [DefaultValue(0)]
    [Description(
        "Define the height of the slide pop-up window in pixels. A slide pop-up window opens to display a menu or filter panel and is typically used on mobile/tablet devices. If you set it to 0, the window takes the full browser page height.")]
    public int Height { get; set; }

    [DataMember]
    [DisplayName("Title")]
    [Description("Define the title for the slide pop-up window.")]
    public string Title { get; set; }

    /// <summary>
    /// Like Title, it has no initializer and starts null, so readers must allow for a missing style
    /// name.
    /// </summary>
    [DataMember]
    [DisplayName("Pop-up style")]
    [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.TextStyle)]
    [Description("Define the background style and paddings for the slide pop-up window.")]
    public string PopupStyle { get; set; }
}
