using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Validation
{
    /// <summary>
    /// What ComponentValidator found wrong with one component of a view (the service's
    /// ValidateComponents answer): the component, its view, its title and the messages.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ComponentValidationItem
    {
        private List<string> _validationMessages = new List<string>();

        [DataMember]
        public Guid ComponentId { get; set; }

        [DataMember]
        public Guid ViewId { get; set; }

        [DataMember]
        public string ComponentTitle { get; set; }

        /// <summary>
        /// The folders of the component's view, joined with '\\'.
        /// </summary>
        [DataMember]
        public string ComponentPath { get; set; }

        [DataMember]
        public List<string> ValidationMessages
        {
            get { return _validationMessages; }
            set { _validationMessages = value ?? new List<string>(); }
        }
    }
}
