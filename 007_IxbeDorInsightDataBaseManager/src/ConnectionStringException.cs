using System;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>Exception throws if connection string is incorrect.</summary>
    public class ConnectionStringException : IxbeDorDBException
    {
        /// <summary>Constructor.</summary>
        /// <param name="innerException">Internal exception.</param>
        public ConnectionStringException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
