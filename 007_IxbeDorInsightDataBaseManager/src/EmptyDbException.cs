/*
 * Fixed-message exception for a database where no probed metadata table exists.
 */
using System;

namespace IxbeDor.Insight.DataBaseManager
{
    public class EmptyDbException : ApplicationException
    {
        public EmptyDbException() : base("Invalid database (It's empty or corrupted).")
        {
        }
    }
}
