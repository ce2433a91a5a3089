/*
 * Transport command reporting that a task run has ended. It says where the run happened (host and
 * port), which task, project and tenant it was for, and how it finished (exit code and failure
 * flag). All eight properties are data members.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    public class ExecutionCompleteCommand : TransportCommand
    {
        /// <summary>
        /// Creates an empty instance whose properties are then set one by one.
        /// </summary>
        public ExecutionCompleteCommand() { }

        /// <summary>
        /// Sets six of the eight members; Id and IsProcessFailed keep their defaults, null and
        /// false, unless they are assigned later.
        /// </summary>
        public ExecutionCompleteCommand(string host, int port, Guid taskId, string projectName, string tenantId, int exitCode)
        {
            Host = host;
            Port = port;
            TaskId = taskId;
            ProjectName = projectName;
            TenantId = tenantId;
            ExitCode = exitCode;
        }

        [DataMember]
        public string Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public Guid TaskId { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public bool IsProcessFailed { get; set; }

        [DataMember]
        public int ExitCode { get; set; }
    }
}
