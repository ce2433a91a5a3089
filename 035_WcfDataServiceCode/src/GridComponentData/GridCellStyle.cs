/*
 * Holds a grid cell's style: text style, background, text color, border width and an optional odd
 * flag. Equality covers all five, so two styles with the same settings compare equal and hash
 * alike. GridCell owns one and forwards its style properties to it.
 */
using System;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace WcfDataService.Code.GridComponentData
{
    public class GridCellStyle
    {
        private TextStyle _textStyle;
        private string _background;
        private string _color;
        /// <summary>
        /// Defaults to 1 for styles made with the parameterless constructor.
        /// </summary>
        private int _borderWidth = 1;
        /// <summary>
        /// Null when not set; in Equals, null matches only null.
        /// </summary>
        private bool? _odd;

        public GridCellStyle()
        {

        }

        public GridCellStyle(TextStyle textStyle, string background, string color, int borderWidth, bool? odd)
        {
            _textStyle = textStyle;
            _background = background;
            _color = color;
            _borderWidth = borderWidth;
            _odd = odd;
        }

        public TextStyle TextStyle
        {
            get { return _textStyle; }
            set { _textStyle = value; }
        }

        public bool? Odd
        {
            get { return _odd; }
            set { _odd = value; }
        }

        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public string Background
        {
            get { return _background; }
            set { _background = value; }
        }

        public int BorderWidth
        {
            get { return _borderWidth; }
            set { _borderWidth = value; }
        }

        /// <summary>
        /// All five fields must match. Text styles are compared with EqualElements, and strings and
        /// the nullable flag by value.
        /// </summary>
        public bool Equals(GridCellStyle other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // A null TextStyle is equal only to another null TextStyle.
            return (other._textStyle == null || _textStyle == null ? ReferenceEquals(other._textStyle, _textStyle) : other._textStyle.EqualElements(_textStyle)) && Equals(other._background, _background)
                   && Equals(other._color, _color) && other._borderWidth == _borderWidth && other._odd.Equals(_odd);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a
            // GridCellStyle.
            if (obj.GetType() != typeof (GridCellStyle)) return false;
            return Equals((GridCellStyle) obj);
        }

        /// <summary>
        /// TextStyle hashes the same elements that EqualElements compares, so equal styles get the
        /// same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 and XOR mixing wrap on overflow instead of
            // throwing, and null fields add 0.
            unchecked
            {
                var result = (_textStyle != null ? _textStyle.GetHashCode() : 0);
                result = (result*397) ^ (_background != null ? _background.GetHashCode() : 0);
                result = (result*397) ^ (_color != null ? _color.GetHashCode() : 0);
                result = (result*397) ^ _borderWidth;
                result = (result*397) ^ (_odd.HasValue ? _odd.Value.GetHashCode() : 0);
                return result;
            }
        }
    }
}
