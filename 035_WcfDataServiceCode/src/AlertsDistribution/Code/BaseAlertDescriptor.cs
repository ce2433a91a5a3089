/*
 * Base for alert descriptors. Each one wraps an alert document together with its project, session
 * and modification time, and decides whether a new alert message should be sent given the messages
 * already issued. Subclasses supply the key that groups messages. CheckAlert looks up earlier
 * messages under that key and applies the document's send conditions. BaseObjectAlertDescriptor
 * adds only an abstract object list for its subclasses to provide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
    internal abstract class BaseAlertDescriptor
    {
        public DateTime StartTime;

        private readonly BaseAlertDocument _document;
        private readonly DateTime _lastModificationTime;
        private readonly Guid _projectId;
        private readonly AutoSession _session;


        protected BaseAlertDescriptor(BaseAlertDocument aDocument, DateTime lastModificationTime, Guid projectId, AutoSession session)
        {
            _document = aDocument;
            _lastModificationTime = lastModificationTime;
            _projectId = projectId;
            _session = session;
        }

        public BaseAlertDocument Document
        {
            get { return _document; }
        }

        /// <summary>
        /// True when any send condition depends on earlier messages. When it is false, CheckAlert
        /// sends every message without looking at history.
        /// </summary>
        public bool HasCheck
        {
            get
            {
                return (
                           Document.SendCondition.SameIssuedEnabled ||
                           Document.SendCondition.UntilSameResolvedEnabled ||
                           Document.SendCondition.FromSameEnabled
                        );
            }
        }

        public DateTime LastModificationTime
        {
            get { return _lastModificationTime; }
        }

        protected ProjectStorageHolder Project
        {
            get
            {
                // Looked up anew through the service provider on each access, using the session id
                // and the project id.
                return ServiceProvider.Instance.GetProjectHolder(new ComponentToken(Session.Id, _projectId));
            }
        }

        protected Session Session
        {
            get { return _session.Session; }
        }

        public abstract object GetAlertMessageKey(BaseAlertMessage alertMessage);


        public virtual string AlertMessageText
        {
            get { return Document.Name; }
        }


        /// <summary>
        /// The conditions are checked in order. With no earlier message under the key, the message
        /// is sent. SameIssued blocks if any earlier message exists. UntilSameResolved blocks while
        /// any earlier message is not Resolved. FromSame blocks while the newest earlier moment
        /// plus the interval is at or after the new moment. For example, with a last message at
        /// 10:00 and a one-hour interval, a new message at 10:30 or at 11:00 is blocked, and one at
        /// 11:01 is sent.
        /// </summary>
        public bool CheckAlert(BaseAlertMessage alertMessage, Dictionary<object, List<BaseAlertMessage>> allOldAlertMessages)
        {
            if (!HasCheck)
            {
                return true;
            }
            object key = GetAlertMessageKey(alertMessage);
            List<BaseAlertMessage> list;
            // A missing key and an empty list are treated the same: the message is sent.
            if (!allOldAlertMessages.TryGetValue(key, out list)
                || list.Count == 0)
            {
                return true;
            }
            if (Document.SendCondition.SameIssuedEnabled)
            {
                return false;
            }
            if (Document.SendCondition.UntilSameResolvedEnabled)
            {
                if (list.Any(message => message.State != EAlertStatus.Resolved))
                {
                    return false;
                }
            }
            if (Document.SendCondition.FromSameEnabled)
            {
                if (list.Max(message => message.Moment).AddDateTimeDuration(Document.SendCondition.FromSameInterval) >= alertMessage.Moment)
                {
                    return false;
                }
            }
            return true;
        }

        public DateTime GetFromDateTime(DateTime nowTime)
        {
            return Document.GetFromDateTime(nowTime);
        }
    }

    internal abstract class BaseObjectAlertDescriptor : BaseAlertDescriptor
    {
        public abstract List<object> GetObjects();

        protected BaseObjectAlertDescriptor(BaseAlertDocument aDocument, DateTime aLastModificationTime, Guid projectId, AutoSession session)
            : base(aDocument, aLastModificationTime, projectId, session)
        {
        }
    }
}
