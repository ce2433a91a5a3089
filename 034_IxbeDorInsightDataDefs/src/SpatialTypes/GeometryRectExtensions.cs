namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    public static class GeometryRectExtensions
    {
        /// <summary>
        /// True for a null rectangle or one that covers no area.
        /// </summary>
        public static bool IsNullOrEmpty(this GeometryRect rect)
        {
            return rect == null || rect.IsEmpty;
        }

        /// <summary>
        /// The rectangle itself, or the other one when it is null or empty.
        /// </summary>
        public static GeometryRect Or(this GeometryRect rect, GeometryRect other)
        {
            return rect.IsNullOrEmpty() ? other : rect;
        }
    }
}
