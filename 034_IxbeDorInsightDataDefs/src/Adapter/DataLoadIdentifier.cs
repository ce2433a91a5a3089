/*
 * Pairs a project GUID with a data load GUID as a data contract, so both travel together when
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    public class DataLoadIdentifier
    {
        #region Private Variables

        private Guid _projectId;
        private Guid _dataLoadId;

        #endregion

        #region Public Properties
        
        /// <summary>
        /// DataContractSerializer writes only members marked DataMember, and an unset ID stays
        /// Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid ProjectId
        {
            get => _projectId;
            set => _projectId = value;
        }

        [DataMember]
        public Guid DataLoadId
        {
            get => _dataLoadId;
            set => _dataLoadId = value;
        }

        #endregion
    }
}
