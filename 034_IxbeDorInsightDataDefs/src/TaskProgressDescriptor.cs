/*
 * Serializable pair of identifiers, a task id and a state id, copied from a TaskProgress.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class TaskProgressDescriptor
    {
        #region Public Constructors
        /// <summary>
        /// Leaves both ids at Guid.Empty.
        /// </summary>
        public TaskProgressDescriptor()
        {
        }

        /// <summary>
        /// Internal, so only code in this assembly can build a descriptor from a TaskProgress; it
        /// copies just the two ids.
        /// </summary>
        internal TaskProgressDescriptor(TaskProgress progress)
        {
            TaskId = progress.TaskId;
            StateId = progress.StateId;
        }
        #endregion Public Constructors

        #region Public Properties
        [DataMember]
        public Guid TaskId { get; set; }

        [DataMember]
        public Guid StateId { get; set; }
        #endregion Public Properties
    }
}
