/*
 * Defines two serializable style value types: a font description and a single-color background.
 * Every public property is a DataContract data member, and each color string is routed through a
 * JSON color converter when Newtonsoft.Json writes or reads it. Font pairs each style value with a
 * Has flag that is also serialized but takes no part in equality or hashing. Both classes give
 * value equality, and their Equals(object) accepts only an argument whose runtime type is exactly
 * that class.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    public class Font
    {
        #region Public constructor

        /// <summary>
        /// Leaves the field initializers in force: Arial, size 11, no underline, bold or italic,
        /// the default color string, and every Has flag true.
        /// </summary>
        public Font()
        {

        }

        /// <summary>
        /// Sets only the six style values; all six Has flags keep their default of true.
        /// </summary>
        public Font(string fontFamily, int fontSize, bool underline, bool bold, bool italic, string color)
        {
            _fontFamily = fontFamily;
            _fontSize = fontSize;
            _underline = underline;
            _bold = bold;
            _italic = italic;
            _color = color;
        }

        #endregion

        #region Public properties

        [DataMember]
        public string FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        [DataMember]
        public int FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        [DataMember]
        public bool Underline
        {
            get { return _underline; }
            set { _underline = value; }
        }

        [DataMember]
        public bool Bold
        {
            get { return _bold; }
            set { _bold = value; }
        }

        [DataMember]
        public bool Italic
        {
            get { return _italic; }
            set { _italic = value; }
        }

        /// <summary>
        /// The converter applies only to Newtonsoft.Json; DataContract serializers ignore this
        /// attribute and handle the raw string.
        /// </summary>
        [JsonConverter(typeof(JsonColorConverter))]
        [DataMember]
        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// The Has flags are stored and serialized next to the values, but no code in this class
        /// reads them.
        /// </summary>
        [DataMember]
        public bool HasFontFamily
        {
            get { return _hasFontFamily; }
            set { _hasFontFamily = value; }
        }

        [DataMember]
        public bool HasFontSize
        {
            get { return _hasFontSize; }
            set { _hasFontSize = value; }
        }

        [DataMember]
        public bool HasUnderline
        {
            get { return _hasUnderline; }
            set { _hasUnderline = value; }
        }

        [DataMember]
        public bool HasBold
        {
            get { return _hasBold; }
            set { _hasBold = value; }
        }

        [DataMember]
        public bool HasItalic
        {
            get { return _hasItalic; }
            set { _hasItalic = value; }
        }

        [DataMember]
        public bool HasColor
        {
            get { return _hasColor; }
            set { _hasColor = value; }
        }

        #endregion

        #region Private variable

        private string _fontFamily = "Arial";
        private bool _hasFontFamily = true;
        private int _fontSize = 11;
        private bool _hasFontSize = true;
        private bool _underline;
        private bool _hasUnderline = true;
        private bool _bold;
        private bool _hasBold = true;
        private bool _italic;
        private bool _hasItalic = true;
        private string _color = "#FF000000";
        private bool _hasColor = true;

        #endregion

        #region Comparer

        /// <summary>
        /// Compares the six style values, with strings compared through object.Equals so two null
        /// strings count as equal; the Has flags are skipped, so fonts differing only in flags are
        /// equal.
        /// </summary>
        public bool Equals(Font other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other._fontFamily, _fontFamily) && other._fontSize == _fontSize && other._underline.Equals(_underline) && other._bold.Equals(_bold) && other._italic.Equals(_italic) && Equals(other._color, _color);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so an instance of a derived class passed in here is
            // rejected.
            if (obj.GetType() != typeof(Font)) return false;
            return Equals((Font)obj);
        }

        /// <summary>
        /// Combines the same six fields as Equals, so equal fonts get equal hashes; null strings
        /// add 0, and unchecked lets the multiply-by-397 steps wrap instead of throwing under
        /// checked arithmetic.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (_fontFamily != null ? _fontFamily.GetHashCode() : 0);
                result = (result * 397) ^ _fontSize;
                result = (result * 397) ^ _underline.GetHashCode();
                result = (result * 397) ^ _bold.GetHashCode();
                result = (result * 397) ^ _italic.GetHashCode();
                result = (result * 397) ^ (_color != null ? _color.GetHashCode() : 0);
                return result;
            }
        }
        #endregion
    }

    [DataContract]
    public class SolidBackground : Background
    {
        public SolidBackground()
        {

        }

        /// <summary>
        /// The parameterless constructor leaves the color null; this one stores whatever string is
        /// passed, null included.
        /// </summary>
        public SolidBackground(string color)
        {
            _color = color;
        }

        [DataMember]
        [JsonConverter(typeof(JsonColorConverter))]
        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }

        private string _color;

        public bool Equals(SolidBackground other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // object.Equals makes two null colors equal and otherwise uses string value
            // comparison.
            return Equals(other._color, _color);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Like Font, only the exact SolidBackground type passes; derived instances fail here.
            if (obj.GetType() != typeof(SolidBackground)) return false;
            return Equals((SolidBackground)obj);
        }

        public override int GetHashCode()
        {
            // A null color hashes to 0, matching Equals, which treats two null colors as equal.
            return (_color != null ? _color.GetHashCode() : 0);
        }
    }
}
