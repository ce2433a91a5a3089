namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// Represents a line position.
    /// </summary>
    public enum TransitionOrientation
    {
        /// <summary>
        /// None is 0 and is the default value; it means no line direction has been set.
        /// </summary>
        None,

        /// <summary>
        /// A horizontal line that's pointed to the left position.
        /// </summary>
        Left,
        /// <summary>
        /// A vertical line that's pointed to the top position.
        /// </summary>
        Top,
        /// <summary>
        /// A horizontal line that's pointed to the right position.
        /// </summary>
        Right,
        /// <summary>
        /// A vertical line that's pointed to the bottom position.
        /// </summary>
        Bottom
    }
}
