/*
 * Holds the serializable settings for grouping map pins: display flags and pixel sizes with
 * defaults, a list of value-to-color thresholds, and raw image bytes. Each PinGroupColorThreshold
 * pairs an integer Value with a CSS rgba color string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
	/// <summary>
	/// One step of the group color scale, edited through the color property editor.
	/// </summary>
	[DataContract]
	public class PinGroupColorThreshold
	{
		[DataMember]
		[DisplayName("Value")]
		[Description("N/A")]
		public int Value { get; set; }

		[DataMember]
		[DisplayName("Color")]
		[Description("N/A")]
		[CustomEditor(Common.EPropertyGridEditorType.Color)]
		public string Color { get; set; }
	}

	[DataContract]
	public class PinGroupSettings
	{
		[DataMember]
		[DisplayName("Pin group type")]
		public EPinGroupType PinGroupType { get; set; }

		/// <summary>
		/// DefaultValue only describes the default to designers and serializers, and the
		/// initializer is what actually sets true, so change both together.
		/// </summary>
		[DataMember]
		[DisplayName("Show bounds")]
		[Description("N/A")]
		[DefaultValue(true)]
		public bool ShowBounds { get; set; } = true;

		[DataMember]
		[DisplayName("Max group radius")]
		[Description("N/A")]
		[DefaultValue(40)]
		public int MaxGroupRadius { get; set; } = 40;

		[DataMember]
		[DisplayName("Group pin width")]
		[Description("N/A")]
		[DefaultValue(40)]
		public int GroupPinWidth { get; set; } = 40;

		[DataMember]
		[DisplayName("Group pin height")]
		[Description("N/A")]
		[DefaultValue(40)]
		public int GroupPinHeight { get; set; } = 40;

		[DataMember]
		[DisplayName("Zoom to bounds")]
		[Description("N/A")]
		[DefaultValue(true)]
		public bool ZoomToBounds { get; set; } = true;

		[DataMember]
		[DisplayName("Show count label")]
		[Description("N/A")]
		[DefaultValue(true)]
		public bool ShowCountLabel { get; set; } = true;

		/// <summary>
		/// Starts with three thresholds in ascending order, 0, 10 and 100, each with its own color
		/// at 0.6 opacity; assigning a new list replaces all three.
		/// </summary>
		[DataMember]
		[DisplayName("Colors")]
		public List<PinGroupColorThreshold> Colors { get; set; } = new List<PinGroupColorThreshold>{
			new PinGroupColorThreshold() { Value = 0, Color = "rgba(110, 204, 57, 0.6)" },
			new PinGroupColorThreshold() { Value = 10, Color = "rgba(240, 194, 12, 0.6)" },
			new PinGroupColorThreshold() { Value = 100, Color = "rgba(241, 128, 23, 0.6)" }
		};

		[DataMember]
		public byte[] ImageData { get; set; }
	}
}
