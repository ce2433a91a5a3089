/*
 * Holds key/value fields on an alert message and uses them in two ways. ApplyDescriptionPattern
 * fills a description template by replacing each <Key> placeholder with that field's value and
 * writes the result into Description. Details builds a multi-line listing of every field by Name,
 * recomputed on each read, and returns an empty string unless SendRecordData is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Newtonsoft.Json;
using IxbeDor.Insight.DataDefs.Alerts;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DataContract]
    [KnownType(typeof(ProcessAlertMessage))]
    [KnownType(typeof(RecordAlertMessage))]
    public abstract partial class AlertMessageWithFields : BaseAlertMessage
    {
        /// <summary>
        /// Starts as an empty list, so the loops below run over no fields for a new message.
        /// </summary>
        private List<AlertMessageField> _fields = new List<AlertMessageField>();
        [DataMember]
        public List<AlertMessageField> Fields
        {
            get
            {
                return _fields;
            }

            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// A null aDescription leaves Description unchanged. Replacement is case-sensitive and runs
        /// field by field in list order, and a placeholder with no matching Key stays as written.
        /// Example: "CPU &lt;Load&gt;" with Key "Load" and Value 95 gives "CPU 95", while a null
        /// Value gives "CPU [Undefined value]".
        /// </summary>
        public void ApplyDescriptionPattern(string aDescription)
        {
            if (aDescription != null)
            {
                StringBuilder sbRes = new StringBuilder(aDescription);
                foreach (AlertMessageField field in Fields)
                {
                    sbRes.Replace("<" + field.Key + ">", (field.Value != null) ? field.Value.ToString() : "[Undefined value]");
                }

                Description = sbRes.ToString();
            }
        }

        [JsonProperty]
        public override string Details
        {
            get
            {
                // Without SendRecordData the whole text is suppressed, including the header and
                // footer lines.
                if (!SendRecordData)
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("------ {0} properties --------", this.AlertType));
                // Sorting by Name keeps the listing order independent of list order; Name is
                // printed here, not Key.
                foreach (AlertMessageField @field in Fields.OrderBy(f => f.Name))
                {
                    sb.AppendLine(string.Format("{0}: {1}", @field.Name, @field.Value != null ? @field.Value.ToString() : "[Undefined value]"));
                }
                sb.AppendLine("----------------------------");
                return sb.ToString();
            }
        }
    }
}
