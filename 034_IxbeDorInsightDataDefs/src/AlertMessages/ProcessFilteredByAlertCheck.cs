/*
 * Pairs a process Guid with a list of named fields for data-contract transfer. The parameterless
 * constructor leaves ProcessID as Guid.Empty, and both constructors start with an empty field
 * list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DataContract]
    public class ProcessFilteredByAlertCheck
    {
        [DataMember]
        public System.Guid ProcessID;

        [DataMember]
        public List<AlertMessageField> VariablesWithNames = new List<AlertMessageField>();

        public ProcessFilteredByAlertCheck()
        {
        }
        
        public ProcessFilteredByAlertCheck(System.Guid processID)
        {
            ProcessID = processID;
        }
    }
}
