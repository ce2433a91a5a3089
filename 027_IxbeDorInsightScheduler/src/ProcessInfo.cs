/*
 * Holds one task run's state: the started Process, project and tenant, the task item and its id,
 * exit code, start time and failure flag. The Process field is excluded from XML serialization, so
 * only the descriptive values are written.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.Scheduler
{
    public class ProcessInfo
    {
        [XmlIgnore]
        public Process Process;

        public string ProjectName { get; set; }
        public string TenantId { get; set; }
        public TaskItem TaskItem { get; set; }

        public Guid TaskId { get; set; }

        public int ExitCode { get; set; }

        public DateTime StartTime { get; set; }

        public bool IsFailed { get; set; }

        /// <summary>
        /// Parameterless constructor, which XmlSerializer requires to rebuild the object.
        /// </summary>
        public ProcessInfo()
        {
        }

        /// <summary>
        /// Stamps StartTime with local time and copies TenantId and SessionId from the task item,
        /// which therefore must not be null.
        /// </summary>
        public ProcessInfo(Process process, string projectName, TaskItem aTaskItem)
        {
            Process = process;
            ProjectName = projectName;
            TaskItem = aTaskItem;
            StartTime = DateTime.Now;
            TenantId = aTaskItem.TenantId;
            TaskId = aTaskItem.SessionId;
        }

        public ProcessInfo(string projectName, string tenantId)
        {
            ProjectName = projectName;
            TenantId = tenantId;
        }

        /// <summary>
        /// Leaves Process null and StartTime at its default value.
        /// </summary>
        public ProcessInfo(string projectName, string tenantId, Guid taskId, int exitCode)
        {
            ProjectName = projectName;
            TenantId = tenantId;
            TaskId = taskId;
            ExitCode = exitCode;
        }
    }
}
