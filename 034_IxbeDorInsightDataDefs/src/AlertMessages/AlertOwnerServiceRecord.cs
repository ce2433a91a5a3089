/*
 * Describes one recipient filter for alerts: an optional alert name, a scope, a time window, a
 * severity threshold and an escalation flag, plus an e-mail list. Check tests a message against
 * each criterion in turn and returns false at the first mismatch. An empty name or scope, or a
 * null interval bound, skips that criterion. ToString renders the same criteria as short readable
 * text. Every member is a plain data-contract property, so the filter is filled by serialization
 * or by setters before Check is called.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "AlertOwnerServiceRecord")]
    [DataContract]
    public class AlertOwnerServiceRecord : InsightObject
    {
        private string _alertMessageName = null;
        [DataMember]
        public string AlertMessageName
        {
            get { return _alertMessageName; }
            set { _alertMessageName = value; }
        }

        private string _scope = null;
        [DataMember]
        public string Scope
        {
            get { return _scope; }
            set { _scope = value; }
        }

        private DateTime? _intervalStart = null;
        [DataMember]
        public DateTime? IntervalStart
        {
            get { return _intervalStart; }
            set { _intervalStart = value; }
        }

        private DateTime? _intervalEnd = null;
        [DataMember]
        public DateTime? IntervalEnd
        {
            get { return _intervalEnd; }
            set { _intervalEnd = value; }
        }

        /// <summary>
        /// Defaults to Critical, which is the threshold Check compares message severities against.
        /// </summary>
        private EAlertSeverityType _severity = EAlertSeverityType.Critical;
        [DataMember]
        public EAlertSeverityType Severity
        {
            get { return _severity; }
            set { _severity = value; }
        }

        private bool _isEscalated = false;
        [DataMember]
        public bool IsEscalated
        {
            get { return _isEscalated; }
            set { _isEscalated = value; }
        }

        /// <summary>
        /// Not read by Check or ToString; it only carries addresses alongside the filter.
        /// </summary>
        private List<string> _eMails = new List<string>();
        [DataMember]
        public List<string> EMails
        {
            get { return _eMails; }
            set { _eMails = value; }
        }

        /// <summary>
        /// Checks whether acceptor is interested in alert.
        /// </summary>
        public bool Check(BaseAlertMessage alertMessage, DateTime now)
        {
            // The name comparison is exact and case-sensitive.
            if ((!string.IsNullOrEmpty(_alertMessageName)) && (_alertMessageName != alertMessage.Name))
            {
                return false;
            }

            // Scope applies only to metric alerts, and every other message type passes this step
            // even when a scope is set. "Total" in any letter case requires IsTotal; any other
            // value must equal the dimension's Name exactly.
            if ((!string.IsNullOrEmpty(_scope)) && (alertMessage is MetricAlertMessage))
            {
                if ("Total".Equals(_scope, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!((MetricAlertMessage)alertMessage).IsTotal)
                    {
                        return false;
                    }
                }
                else if (_scope != ((MetricAlertMessage)alertMessage).Dimension.Name)
                {
                    return false;
                }
            }

            // Both bounds are inclusive, so a now equal to IntervalStart or IntervalEnd still
            // passes.
            if (IntervalStart.HasValue && (now < IntervalStart.Value))
            {
                return false;
            }

            if (IntervalEnd.HasValue && (now > IntervalEnd.Value))
            {
                return false;
            }

            // A message passes only when its Severity is at or below this filter's Severity in the
            // enum's underlying order.
            if (Severity < alertMessage.Severity)
            {
                return false;
            }

            // An escalated filter accepts only Correlated messages, and a non-escalated filter
            // accepts only messages in any other state, so a message can match just one of the two
            // kinds.
            if (IsEscalated != (alertMessage.State == EAlertStatus.Correlated))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// ToString gives back a human readable string explaining filter.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(_alertMessageName))
            {
                sb.AppendFormat("Alert name: {0}; ", _alertMessageName);
            }
            if (!string.IsNullOrEmpty(_scope))
            {
                sb.AppendFormat("Scope: {0}; ", _scope);
            }
            if (IntervalStart != null)
            {
                // The invariant culture makes the date text the same on every machine.
                sb.AppendFormat("Start time: {0}; ", IntervalStart.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (IntervalEnd != null)
            {
                sb.AppendFormat("End time: {0}; ", IntervalEnd.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // Severity is written even when it still holds its default.
            sb.AppendFormat("Severity: {0}; ", Severity);
            if (IsEscalated)
            {
                sb.Append("Escalated; ");
            }
            return sb.Length > 0 ? sb.ToString() : "Empty";
        }
    }
}
