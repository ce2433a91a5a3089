using System;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Exceptions that are thrown when view can not be found.
    /// </summary>
    public class ViewNotFoundException : Exception
    {
        /// <summary>
        /// Creates new instance of ViewNotFoundException.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ViewNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Creates new instance of ViewNotFoundException.
        /// </summary>
        /// <param name="message"></param>
        public ViewNotFoundException(string message)
            : base(message)
        { }
    }
}
