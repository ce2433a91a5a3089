using System;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Thrown when the database is newer than this Insight version expects.
    /// </summary>
    public class NewerDbException : ApplicationException
    {
        public NewerDbException(string message) : base(message)
        {
        }
    }
}
