/*
 * Describes one execution of a plan for a project: the JobSettings to run with, plan and project
 * identity, timing, status and limits on running in parallel. GetDataRow turns the item into the
 * values of a status row. IsMyTime tells whether the item is due at a given instant by comparing
 * that instant with ExecutedTime. Both constructors that take settings reject null, while the
 * parameterless one leaves Settings null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.JsonConverters;
using log4net;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    public class TaskItem : TransportCommand
    {
        private JobSettings _settings;
        private DateTime _executedTime;
        private Guid _projectId;
        private string _executePath;
        private string _projectName;
        private string _planName;
        private Guid _planId;
        private string _frequency;
        private TimeSpan? _duration;
        private bool _isAutomatic;
        private bool _isExecutionPlan;
        private Guid _sessionId;

        public TaskItem()
        {
        }

        /// <summary>
        /// Stores the settings only. SessionId stays Guid.Empty, unlike with the four-argument
        /// constructor.
        /// </summary>
        public TaskItem([NotNull] JobSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _settings = settings;
        }

        public TaskItem([NotNull] JobSettings settings, string name, DateTime executedTime, Guid projectId)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _settings = settings;
            _planName = name;
            _executedTime = executedTime;
            _projectId = projectId;
            // The session id is copied once, so later changes to settings.SessionId do not reach
            // this item.
            _sessionId = settings.SessionId;
        }

        [DataMember]
        public Guid ProjectId
        {
            get => _projectId;
            set => _projectId = value;
        }

        [DataMember]
        public JobSettings Settings
        {
            get => _settings;
            set => _settings = value;
        }

        /// <summary>
        /// Newtonsoft.Json reads and writes this nullable value through JsonTimeSpanConverter.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? Duration
        {
            get => _duration;
            set => _duration = value;
        }

        [DataMember]
        public bool IsAutomatic
        {
            get => _isAutomatic;
            set => _isAutomatic = value;
        }

        [DataMember]
        public string ExecutePath
        {
            get => _executePath;
            set => _executePath = value;
        }

        [DataMember]
        public bool IsExecutionPlan
        {
            get => _isExecutionPlan;
            set => _isExecutionPlan = value;
        }

        /// <summary>
        /// Items created through a constructor start with the status Scheduled.
        /// </summary>
        [DataMember]
        public EDataLoadStatus Status { get; set; } = EDataLoadStatus.Scheduled;

        [DataMember]
        public string Frequency
        {
            get => _frequency;
            set => _frequency = value;
        }

        [DataMember]
        public DateTime ExecutedTime
        {
            get => _executedTime;
            set => _executedTime = value;
        }

        [DataMember]
        public Guid PlanId
        {
            get => _planId;
            set => _planId = value;
        }

        [DataMember]
        public string PlanName
        {
            get => _planName;
            set => _planName = value;
        }

        [DataMember]
        public string ProjectName
        {
            get => _projectName;
            set => _projectName = value;
        }

        [DataMember]
        public Guid SessionId
        {
            get => _sessionId;
            set => _sessionId = value;
        }

        /// <summary>
        /// Tenant whose project the task runs for (multi-tenant installations).
        /// </summary>
        [DataMember]
        public string TenantId { get; set; }

        /// <summary>
        /// Period the task loads data for, when it is given one.
        /// </summary>
        [DataMember]
        public Common.TypeUtils.DateTimeInterval DataloadInterval { get; set; }

        /// <summary>
        /// The task may not run while another task of the same plan runs.
        /// </summary>
        [DataMember]
        public bool DoNotExecuteInParallel { get; set; }

        /// <summary>
        /// Plans the task may not run together with.
        /// </summary>
        [DataMember]
        public List<Guid> DoNotExecuteInParallelWith { get; set; } = new List<Guid>();

        /// <summary>
        /// The run's status row: session, plan id and name, executed time, status and whether it
        /// ran automatically. Derived items append their own columns.
        /// </summary>
        public virtual object[] GetDataRow(EDataLoadStatus status, bool isAutomatic)
        {
            // The status and flag come from the arguments, not from Status and IsAutomatic. For
            // example, GetDataRow(EDataLoadStatus.Scheduled, false) puts "Scheduled" and false in
            // the row whatever the item holds. The status travels as its enum name.
            return new object[]
            {
                SessionId,
                PlanId,
                PlanName,
                ExecutedTime,
                status.ToString(),
                isAutomatic
            };
        }

        /// <summary>
        /// The item is due only when ExecutedTime equals span exactly. DateTime.Equals compares
        /// ticks and ignores Kind, so 10:00:00.000 against 10:00:00.500 is false, even though the
        /// debug line prints both as 10:00:00.
        /// </summary>
        public bool IsMyTime(DateTime span, bool advancedLog = false)
        {
            if (advancedLog)
            {
                // Logging happens only when advancedLog is true. The seconds-only format hides
                // differences of less than a second.
                _logger.DebugFormat(
                    "Current time={0} Last time={1} Plan name={2}",
                    span.ToString("yyyy-MM-dd HH:mm:ss"),
                    _executedTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    _planName);
            }

            return _executedTime.Equals(span);
        }

        /// <summary>
        /// A single static logger is shared by all TaskItem instances.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TaskItem));
    }
}
