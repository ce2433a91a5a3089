namespace Ixbedor.Insight.Pdf
{
    /// <summary>
    /// Only the solid style is defined.
    /// </summary>
    public enum LineStyle
    {
        Solid = 0
    }

    public enum GraphicsMode
    {
        /// <summary>
        /// The lowercase member names match PDFlib keywords.
        /// </summary>
        fill,
        stroke
    }

    public enum VerticalAlignment
    {
        /// <summary>
        /// Align top
        /// </summary>
        Top,

        /// <summary>
        /// Align center
        /// </summary>
        Center,

        /// <summary>
        /// Align bottom
        /// </summary>
        Bottom,
    }

    /// <summary>
    /// Where the remaining space is placed
    /// </summary>
    public enum PictureAlignment
    {
        Center,
        TopLeft
    }

    public enum SizeMode
    {
        /// <summary>
        /// Stretch if the picture is too little
        /// </summary>
        Stretch,

        /// <summary>
        /// Shrink along the larger axis if it is too big
        /// </summary>
        Zoom,

        /// <summary>
        /// Fit exactly and crop if necessary
        /// </summary>
        Clip,
    }

    /// <summary>
    /// Which gridlines are drawn.
    /// </summary>
    public enum EGridlines { None, Vertical, Horizontal, Both };
}
