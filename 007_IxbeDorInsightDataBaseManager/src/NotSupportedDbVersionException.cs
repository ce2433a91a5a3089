using System;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Thrown for database versions too old to be upgraded (4.0 to 4.2).
    /// </summary>
    public class NotSupportedDbVersionException : ApplicationException
    {
        public NotSupportedDbVersionException(string message) : base(message)
        {
        }
    }
}
