/*
 * Declares the internal contract for starting, stopping and tracking processes built from TaskItem
 * values, reporting their completion, checking for failed data loads, and notifying a settable
 * callback with a ProcessInfo.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.Scheduler
{
    internal interface IProcessManager
    {
        /// <summary>
        /// Both filters default to null; it is up to the implementer how a null filter narrows the
        /// list.
        /// </summary>
        List<ProcessInfo> GetStartedProcesses(string projectName = null, string tenantId = null);
        CurrentTimeResponse StartProcess(TaskItem item);
        List<TaskItem> StopProcess(Guid id);
        List<TaskItem> KillAll();
        TransportCommand ExecutionComplete(ExecutionCompleteCommand command);
        TransportCommand StartRemoteProcess(TaskItem item);
        Action<ProcessInfo> ExecutionCompleteAction { get; set; }
        void Stop();
        bool CheckForFailedDataLoads();
        TaskItem FindExecutedTask(Guid taskId);
    }
}
