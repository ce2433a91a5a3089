using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Newtonsoft.Json;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
namespace IxbeDor.Insight.DataDefs.Components
{
	/// <summary>
	/// Chart range for threshold indicator
	/// </summary>
	[DataContract]
	public class ChartRange
	{
		/// <summary>
		/// Decides whether the range is taken from SeriesId or from Value; DataContract
		/// deserialization also skips this default.
		/// </summary>
		private EThresholdType _thresholdType = EThresholdType.Value;

		/// <summary>
		/// This property is used to determine the type of the range
		/// </summary>
		[DataMember]
		[DisplayName("Threshold type")]
		public EThresholdType ThresholdType
		{
			get { return _thresholdType; }
			set { _thresholdType = value; }
		}

		private Guid _seriesId;

		/// <summary>
		/// This property is used to save series id, if range is series based
		/// </summary>
		[DataMember]
		[DisplayName("Series"), Series]
		public Guid SeriesId
		{
			get { return _seriesId; }
			set { _seriesId = value; }
		}

		private Double _value;

		[DataMember]
		[DisplayName("Value")]
		public Double Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// No default color, so this stays null until it is assigned or deserialized.
		/// </summary>
		private string _color;
		/// <summary>
		/// This property is used to save range color
		/// </summary>
		[DataMember]
		[JsonConverter(typeof(JsonColorConverter))]
		[CustomEditor(EPropertyGridEditorType.Color)]
		[DisplayName("Color")]
		public string Color
		{
			get { return _color; }
			set { _color = value; }
		}
	}
}
