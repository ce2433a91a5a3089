/*
 * Describes how a grid cell looks: text style, background, text colour, border width and an
 * optional odd/even row flag. Equality and hashing both use exactly these five values, so two
 * separately built styles with matching settings compare equal. Every field can be changed after
 * construction, which also changes the hash code.
 */
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace WcfDataService.Code.GridComponentData
{
    public class GridCellStyle
    {
        private TextStyle _textStyle;
        private string _background;
        private string _color;
        /// <summary>
        /// The parameterless constructor, which GridCell uses, leaves the border width at 1.
        /// </summary>
        private int _borderWidth = 1;

        public GridCellStyle()
        {
        }

        public GridCellStyle(TextStyle textStyle, string background, string color,int borderWidth)
        {
            _textStyle = textStyle;
            _background = background;
            _color = color;
            _borderWidth = borderWidth;
        }

        /// <summary>
        /// Runs the four-argument constructor first and then sets Odd.
        /// </summary>
        public GridCellStyle(TextStyle textStyle, string background, string color, int borderWidth, bool? odd)
            : this(textStyle, background, color, borderWidth)
        {
            Odd = odd;
        }

        /// <summary>
        /// Odd or even row (null: neither); part of the style's equality.
        /// </summary>
        public bool? Odd { get; set; }

        public TextStyle TextStyle
        {
            get { return _textStyle; }
            set { _textStyle = value; }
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
        /// Returns false for null and true for the same instance. Otherwise it compares all five
        /// fields. Odd uses Nullable equality, so null matches only null, and false does not match
        /// null.
        /// </summary>
        public bool Equals(GridCellStyle other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Calls EqualElements on the other style's text style when it is set; a null TextStyle
            // on the other side matches only a null TextStyle here; background and colour use
            // static Equals, which accepts nulls.
            return (other._textStyle == null ? _textStyle == null : other._textStyle.EqualElements(_textStyle))
                   && Equals(other._background, _background)
                   && Equals(other._color, _color)
                   && other._borderWidth == _borderWidth
                   && other.Odd.Equals(Odd);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Because the type must match exactly, an instance of a derived type is never equal to
            // a plain GridCellStyle through this overload.
            if (obj.GetType() != typeof(GridCellStyle))
            {
                return false;
            }
            return Equals((GridCellStyle)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field. The unchecked block lets
                // overflow wrap. Null fields add 0. A null Odd and a false Odd both add 0, so they
                // hash alike, but Equals still tells them apart.
                int hashCode = (_textStyle != null ? _textStyle.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_background != null ? _background.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_color != null ? _color.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ _borderWidth;
                hashCode = (hashCode * 397) ^ (Odd.HasValue ? Odd.Value.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
