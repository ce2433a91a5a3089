/*
 * Named style combining an optional background, a font and an alignment for text elements.
 * EqualElements and GetHashCode look only at those three values and leave the name out.
 */
using System.Runtime.Serialization;

using IxbeDor.Insight.Common.JsonConverters;
namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    [DataContract]
    [JsonIncludeType]
    public class TextStyle : BaseStyle
    {
        /// <summary>
        /// Null means no background, and many default styles pass null here.
        /// </summary>
        private Background _background;
        /// <summary>
        /// A new Font for objects from the parameterless constructor; the four-argument constructor
        /// stores whatever font it is given, null included.
        /// </summary>
        private Font _font = new Font();
        private EAlignType _alignType = EAlignType.Left;

        public TextStyle()
        {
        }

        public TextStyle(string name, Background background, Font font, EAlignType alignType)
            : base(name)
        {
            _background = background;
            _font = font;
            _alignType = alignType;
        }

        [DataMember]
        public Background Background
        {
            get { return _background; }
            set { _background = value; }
        }

        [DataMember]
        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        [DataMember]
        public EAlignType AlignType
        {
            get { return _alignType; }
            set { _alignType = value; }
        }

        public bool EqualElements(TextStyle other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Background and Font are compared with object.Equals, so the result depends on their
            // own Equals overrides, while the enum compares by value.
            return Equals(other._background, _background) && Equals(other._font, _font) && Equals(other._alignType, _alignType);
        }

        public override int GetHashCode()
        {
            // Combines the three fields with the multiply-by-397 and XOR pattern, counting null as
            // 0; overflow wraps in C#'s default unchecked context.
            int result = (_background != null ? _background.GetHashCode() : 0);
            result = (result * 397) ^ (_font != null ? _font.GetHashCode() : 0);
            result = (result * 397) ^ (_alignType).GetHashCode();
            return result;
        }
    }
}
