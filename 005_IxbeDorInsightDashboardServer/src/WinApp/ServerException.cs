using System;

namespace IxbeDor.Insight.DashboardServer.WinApp
{
    /// <summary>
    /// A data-load failure that ends the execution plan's run (a step asked to cancel on error, a
    /// save or executor start failed); the engine logs it as an error and notifies the plan's
    /// recipients.
    /// </summary>
    [Serializable]
    public class ServerException : Exception
    {
        public ServerException(string message)
            : base(message)
        {
        }

        public ServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
