using System;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.DashboardServer.WinApp
{
    /// <summary>
    /// Stops the execution plan's run on purpose: the engine logs it as a warning and sends the
    /// notification it names (none, the run's summary, or the failure).
    /// </summary>
    [Serializable]
    public class StopExecutionException : Exception
    {
        public StopExecutionException(string message, ENotificationType notificationType = ENotificationType.None)
            : base(message)
        {
            NotificationType = notificationType;
        }

        public ENotificationType NotificationType { get; }
    }
}
