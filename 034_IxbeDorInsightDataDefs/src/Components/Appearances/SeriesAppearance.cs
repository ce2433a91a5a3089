/*
 * Per-series display settings: caption, column width, coloring, number format, text styles and a
 * per-cell character limit, serialized by contract. The properties are plain field wrappers whose
 * start values come from the initializers below. The static GetText applies a character limit
 * independently of any instance, so callers pass MaxNumberOfCharacters or any other limit
 * themselves.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
	public class SeriesAppearance
	{
		private string _caption;
        private int _columnWidth;
        private bool _colorByValue;
        /// <summary>
        /// Starts on the format named Number, with UseCustomFormat starting true.
        /// </summary>
        private string _formatName = "Number";
        private bool _fixedWidth;
        private bool _useCustomFormat = true;
        private bool _customCaption;
        private string _textStyleName = "Grid text style";
        private string _headerTextStyleName = "Grid headers text style";
        private string _headerHoverStyleName = "Grid headers text hover style";
        /// <summary>
        /// The only string field set explicitly to null. The style and format strings all start
        /// with a name.
        /// </summary>
        private string _colorsName = null;
        /// <summary>
        /// Zero, the start value, leaves text untouched in GetText, which only truncates when the
        /// limit is positive.
        /// </summary>
        private int _maxNumberOfCharacters;
        /// <summary>
        /// Stored as text. JsonColorConverter on CustomColor controls how Json.NET reads and writes
        /// it.
        /// </summary>
        private string _customColor = "#FF000000";
        /// <summary>
        /// Holds default(EColorType) until assigned or deserialized.
        /// </summary>
        private EColorType _colorType;

        /// <summary>
        /// The Color editor edits this string, and JsonColorConverter replaces Json.NET's plain
        /// string handling for it.
        /// </summary>
        [CustomEditor(EPropertyGridEditorType.Color)]
        [DataMember]
        [DisplayName("Custom color")]
        [JsonConverter(typeof(JsonColorConverter))]
        public string CustomColor
        {
            get { return _customColor; }
            set { _customColor = value; }
        }

        [DisplayName("Color type")]
        [DataMember]
        public EColorType ColorType
        {
            get { return _colorType; }
            set { _colorType = value; }
        }
        

        [DataMember]
        [DisplayName("Colors name")]
        public string ColorsName
        {
            get { return _colorsName; }
            set { _colorsName = value; }
        }

        [DisplayName("Custom caption")]
        [DataMember]
        public bool CustomCaption
        {
            get { return _customCaption; }
            set { _customCaption = value; }
        }

        [DisplayName("Column width")]
        [DataMember]
        public int ColumnWidth
        {
            get { return _columnWidth; }
            set { _columnWidth = value; }
        }

        [DataMember]
        [DisplayName("Fixed width")]
        public bool FixedWidth
        {
            get { return _fixedWidth; }
            set { _fixedWidth = value; }
        }

        [DisplayName("Color by value")]
        [DataMember]
        public bool ColorByValue
        {
            get { return _colorByValue; }
            set { _colorByValue = value; }
        }


        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
        [DataMember]
        [DefaultValue("Grid text style")]
        [DisplayName("Text style name")]
        public string TextStyleName
        {
            get { return _textStyleName; }
            set { _textStyleName = value; }
        }

        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
        [DataMember]
        [DefaultValue("Grid headers text style")]
        [DisplayName("Header text style name")]
        public string HeaderTextStyleName
        {
            get { return _headerTextStyleName; }
            set { _headerTextStyleName = value; }
        }

        [CustomEditor(EPropertyGridEditorType.Combo, "styleTypes", "textStyle")]
        [DisplayName("Header text hover style name")]
        [DataMember]
        [DefaultValue("Grid headers text hover style")]        
        public string HeaderHoverStyleName
        {
            get { return _headerHoverStyleName; }
            set { _headerHoverStyleName = value; }
        }

        [CustomEditor(EPropertyGridEditorType.Combo, "seriesFormat")]
		[DataMember]
		[DisplayName("Format name")]
		public string FormatName
		{
			get
			{
				return _formatName;
			}
			set
			{
				_formatName = value;
			}
		}

		[DataMember]
		[DisplayName("Use custom format")]
        public bool UseCustomFormat
		{
			get
			{
				return _useCustomFormat;
			}
			set
			{
				_useCustomFormat = value;
			}
		}

        /// <summary>
        /// Starts null. JsonTextLocalizationConverter handles the caption text whenever Json.NET
        /// reads or writes it.
        /// </summary>
        [DataMember]
        [DisplayName("Header")]
        [JsonConverter(typeof(JsonTextLocalizationConverter))]
        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }

        [DataMember]
        [DisplayName("Max number of characters in a cell")]
        public int MaxNumberOfCharacters
        {
            get { return _maxNumberOfCharacters; }
            set { _maxNumberOfCharacters = value; }
        }

        /// <summary>
        /// Keeps text that fits the limit. Otherwise it cuts so that the result, including the
        /// three-dot suffix, is exactly the limit long. For example, "ABCDEFGHIJ" with limit 8
        /// gives "ABCDE...". A limit of zero or less means no limit.
        /// </summary>
        public static string GetText(string text, int maxNumberOfCharacters)
        {
            if (String.IsNullOrEmpty(text))
            {
                // Null becomes an empty string, and an empty string is returned as is.
                return text ?? String.Empty;
            }
            if (maxNumberOfCharacters > 0 && text.Length > maxNumberOfCharacters)
            {
                // At a limit of 3 or less there is no room for any characters, so only the three
                // dots are returned. For limits 1 and 2 this is longer than the limit.
                if (maxNumberOfCharacters - 3 > 0)
                    return text.Substring(0, maxNumberOfCharacters - 3) + "...";
                return "...";
            }
            return text;
        }
	}
}
