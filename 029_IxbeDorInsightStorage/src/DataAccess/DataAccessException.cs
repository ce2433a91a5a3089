namespace IxbeDor.Insight.Storage.DataAccess
{
    #region Using Directives

    using System;

    #endregion // Using Directives

    /// <summary>
    /// Raised when a data access operation cannot be completed, e.g. a row is not found.
    /// </summary>
    [Serializable]
    public class DataAccessException : Exception
    {
        public DataAccessException(string message)
            : base(message)
        {
        }

        public DataAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
