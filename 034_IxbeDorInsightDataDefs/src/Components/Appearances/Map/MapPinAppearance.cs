using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Map;

/// <summary>
/// Contains settings for pin component on map.
/// </summary>
[DataContract]
[Category("Map appearance")]
public class MapPinAppearance : BaseComponentAppearance
{
    #region Properties

    /// <summary>
    /// Pin settings on a map; the size properties are in pixels, and a pin starts at 24 by 24.
    /// </summary>
    public override EComponentType ComponentType => EComponentType.MapPin;

    /// <summary>
    /// Gets or sets the type of pin.
    /// </summary>
    [DataMember]
    [DisplayName("Pin type")]
    [Description("Select the type for pins on the map.")]
    public EPinType PinType { get; set; }

    /// <summary>
    /// Gets or sets image for pin.
    /// </summary>
    [DataMember]
    [Browsable(false)]
    public string Image { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets image data for pin.
    /// </summary>
    [DataMember]
    public byte[] ImageData { get; set; }

    /// <summary>
    /// Gets or sets the width of the pin.
    /// </summary>
    [DataMember]
    [DisplayName("Pin width")]
    [Description("Set the width of the pin in pixels.")]
    public double PinWidth { get; set; } = 24;

    /// <summary>
    /// Gets or sets the height of the pin.
    /// </summary>
    [DataMember]
    [DisplayName("Pin height")]
    [Description("Set the height of the pin in pixels.")]
    public double PinHeight { get; set; } = 24;

    /// <summary>
    /// Gets or sets the minimum size of the pin.
    /// </summary>
    [DataMember]
    [DisplayName("Min image size")]
    [Description("Set the minimum size in pixels for images set as pins.")]
    public double MinPinSize { get; set; } = 5;

    /// <summary>
    /// Gets or sets the minimum opacity of the pin.
    /// </summary>
    [DataMember]
    [DisplayName("Min pin opacity")]
    [DefaultValue(0.1)]
    [Description("Set the minimum value for pin opacity.")]
    public double MinPinOpacity { get; set; } = 0.1;

    /// <summary>
    /// Gets or sets reduced tooltip as label.
    /// </summary>
    [DataMember]
    [DisplayName("Show reduced tooltip as label")]
    public bool IsTooltipAsLabel { get; set; }

    /// <summary>
    /// Gets or sets the name of the color.
    /// </summary>
    [DataMember]
    [DisplayName("Color name")]
    [Description("Allows you to enter the color that is created under \"Tools>Custom colors>Create color\" and apply it as default for the pin component.")]
    public string NamedColorValue { get; set; }

    /// <summary>
    /// Gets or sets the custom color value.
    /// </summary>
    [DataMember]
    [DisplayName("Custom color")]
    [JsonConverter(typeof(JsonColorConverter))]
    [CustomEditor(EPropertyGridEditorType.Color)]
    [Description("Allows you to set custom color value as default for the pin component.")]
    public string CustomColorValue { get; set; } = "#FF000000";

    /// <summary>
    /// Gets or sets color type.
    /// </summary>
    [DataMember]
    [DisplayName("Color type")]
    [Description("Allows you to select the color type for the pin component.")]
    public EColorType ColorType { get; set; } = EColorType.Auto;

    #endregion
}
