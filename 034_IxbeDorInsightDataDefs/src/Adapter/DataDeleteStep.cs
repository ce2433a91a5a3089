/*
 * Holds the settings of a delete step: how data is deleted (DeleteMode), the duration after which
 * it is deleted (DeleteAfter), and the document reference categories it applies to, all
 * serializable together with the base ExecutionStep.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.ComponentModel;

using IxbeDor.Insight.Common.TypeUtils;

using System.Xml;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Adapter
{    
    [Serializable]
    public class DataDeleteStep : ExecutionStep
    {
        private DataDeleteMode _deleteMode;
        private DateTimeDuration _deleteAfter;
        /// <summary>
        /// Starts as an empty list, but the Documents setter stores any value as given, including
        /// null.
        /// </summary>
        private List<DocumentReferenceCategory> _documents = new List<DocumentReferenceCategory>();

        public DataDeleteStep(string name)
            : base(name)
        {
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the step while reading it
        /// back.
        /// </summary>
        public DataDeleteStep()
            : base()
        {
        }

        public List<DocumentReferenceCategory> Documents
        {
            get
            {
                return _documents;
            }
            set
            {
                _documents = value;                
            }
        }

        /// <summary>
        /// DefaultValue does not set the field; XmlSerializer uses it only to leave out the
        /// DeleteMode attribute when the value equals DeleteForPeriod.
        /// </summary>
        [XmlAttribute("DeleteMode")]
        [DefaultValue(DataDeleteMode.DeleteForPeriod)]
        public DataDeleteMode DeleteMode
        {
            get
            {
                return _deleteMode;
            }
            set
            {
                _deleteMode = value;
            }
        }

        public DateTimeDuration DeleteAfter
        {
            get
            {
                return _deleteAfter;       
            }
            set
            {
                _deleteAfter = value;
            }
        }
    }
}
