/*
 * References one property, named by FieldId, of a process document, and uses the inherited Id and
 * Name to identify the process. Cloning goes through InternalClone, which rebuilds the reference
 * with the checking constructor. Cloning an instance whose Id is empty or whose FieldId is null or
 * empty therefore throws ArgumentException, as the parameterless constructor leaves them.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Process;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    [DisplayName("Process property")]
    public class ProcessPropertyReference : DocumentReference<Process.Process> 
    {
        public ProcessPropertyReference()
        {
        }

        // Ctor for testing
        public ProcessPropertyReference(Guid processId, string processName, string fieldId)
        {
            if (processId == Guid.Empty)
            {
                throw new ArgumentException("Empty process ID");
            }

            if (String.IsNullOrEmpty(fieldId))
            {
                throw new ArgumentException("Empty process property name");
            }

            this.Id = processId;
            this.Name = processName;
            FieldId = fieldId;
        }

        [DataMember]
        public string FieldId
        {
            get;
            set;
        }

        /// <summary>
        /// Hides the base Clone with new so callers get the typed result. The cast holds because
        /// InternalClone always builds a ProcessPropertyReference.
        /// </summary>
        public new ProcessPropertyReference Clone()
        {
            return (ProcessPropertyReference)this.InternalClone();
        }

        protected override DocumentReferenceBase InternalClone()
        {
            return new ProcessPropertyReference(Id, Name, FieldId);
        }
    }

}
