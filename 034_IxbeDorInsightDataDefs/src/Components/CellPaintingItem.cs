using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.ComponentModel;
using IxbeDor.Insight.Common;
using System.Xml.Serialization;
using Newtonsoft.Json;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Common.JsonConverters;
namespace IxbeDor.Insight.DataDefs.Components
{
	/// <summary>
	/// This class is used to save cell painting rules. 
	/// </summary>
	[DataContract]
	[DisplayName("Cell painting item")]
	public class CellPaintingItem
	{
		/// <summary>
		/// No initializer, so the filter type starts as the enum's zero value.
		/// </summary>
		private EFilterType _filterType;

		/// <summary>
		/// This property is used as a filter type, how filters are applied.
		/// </summary>
		[DataMember]
		[DisplayName("Filter type")]
		public EFilterType FilterType
		{
			get { return _filterType; }
			set { _filterType = value; }
		}

		private Guid _seriesId = Guid.Empty;

		[DataMember]
		[DisplayName("Series"), Series]
		public Guid SeriesId
		{
			get { return _seriesId; }
			set { _seriesId = value; }
		}

		private ESeriesPaintingType _seriesPaintingType = ESeriesPaintingType.None;

		[DataMember]
		[DisplayName("Series painting type")]
		public ESeriesPaintingType SeriesPaintingType
		{
			get { return _seriesPaintingType; }
			set { _seriesPaintingType = value; }
		}

		/// <summary>
		/// Typed as object, so the runtime type of the filter value follows whatever was assigned
		/// or deserialized, not one fixed type.
		/// </summary>
		private object _value = null;

		/// <summary>
		/// This property is used as a filter value. 
		/// </summary>
		[DataMember]
		[DisplayName("Value")]
		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// DataContractSerializer does not run field initializers when it deserializes, so this
		/// "Black" and the "White" below apply only to objects built with the constructor; a member
		/// missing from the stream is left null.
		/// </summary>
		/// <summary>
		/// The second filter value (a range's upper bound), compared like Value.
		/// </summary>
		[DataMember]
		[DisplayName("Second value")]
		public object SecondValue { get; set; }

		/// <summary>
		/// The series whose value the painted series is compared with (SeriesValue painting).
		/// </summary>
		[DataMember]
		[DisplayName("Second series"), Series]
		public Guid SecondSeriesId { get; set; }

		/// <summary>
		/// The parameters whose filter values the painted series is compared with (DimensionValue
		/// painting).
		/// </summary>
		[DataMember]
		[DisplayName("Parameter")]
		public Guid ParameterId { get; set; }

		[DataMember]
		[DisplayName("Second parameter")]
		public Guid SecondParameterId { get; set; }

		private string _color = "Black";
		/// <summary>
		/// This property is used to set foreground color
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

		private string _backgroundColor = "White";
		
		/// <summary>
		/// This property is used to set background color. 
		/// </summary>
		[DisplayName("Background color")]
		[CustomEditor(EPropertyGridEditorType.Color)]
		[DataMember]
		[JsonConverter(typeof(JsonColorConverter))]
		public string BackgroundColor
		{
			get { return _backgroundColor; }
			set { _backgroundColor = value; }
		}

		private bool _wholeRow = false;

		[DataMember]
		[DisplayName("Whole row")]
		public bool WholeRow
		{
			get { return _wholeRow; }
			set { _wholeRow = value; }
		}


		private string _icon = string.Empty;
		[DataMember]
		[DisplayName("Icon name")]
		public string Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}


		private bool _iconOnly = false;
		[DataMember]
		[DisplayName("Show icon only")]
		public bool IconOnly
		{
			get { return _iconOnly; }
			set { _iconOnly = value; }
		}


		/// <summary>
		/// No initializer, so the alignment starts as the enum's zero value.
		/// </summary>
		private ELeftRight _iconAlign;
		[DisplayName("Icon align")]
		[DataMember]
		public ELeftRight IconAlign
		{
			get { return _iconAlign; }
			set { _iconAlign = value; }
		}

	}
}
