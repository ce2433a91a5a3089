using System;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Sides
    /// </summary>
    [Flags]
    public enum EResizeType
    {
        /// <summary>
        /// No sides; this is the value 0 of the flags set.
        /// </summary>
        None,

        /// <summary>
        /// Single-bit values, so they can be combined; for example Left | Top equals 5.
        /// </summary>
        Left = 1,

        Right = 2,

        Top = 4,

        Bottom = 8,

        // Names the service (012/035) reads
        HEIGTH,
        WIDTH,
        X,
        Y
    }
}
