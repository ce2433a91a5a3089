/*
 * Processes the alerts of one type for one project. ProcessAlerts reads that type's alert
 * documents from the project's work storage and keeps a descriptor per alert id. A descriptor is
 * rebuilt when its document's last-modified time changes and dropped when the document disappears.
 * Each cached descriptor is then queued on the shared AlertTaskScheduler, where TimerCallback runs
 * it once its StartTime is reached and advances StartTime by the check interval. Subclasses supply
 * the type, descriptor, processing and message construction, and use FillBaseFields and
 * SaveAlertMessages to build messages and store them as one GroupAlertMessage, filtered against
 * earlier messages when the descriptor HasCheck.
 */
namespace WcfDataService.Code.AlertsDistribution.Threads
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AlertMessages;
    using IxbeDor.Insight.DataDefs.Alerts;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.Project;

    using WcfDataService.Code.AlertsDistribution.Code;
    using WcfDataService.Code.ReportGenerator;

    internal abstract class BaseAlertsService
    {
        #region Fields

        /// <summary>
        /// Project whose storage is read, also stamped on every message this service builds.
        /// </summary>
        protected readonly Guid _projectId;

        protected readonly AutoSession _session;

        /// <summary>
        /// Cache keyed by alert document id. It persists across ProcessAlerts calls, so each
        /// descriptor's advanced StartTime carries from one pass to the next.
        /// </summary>
        private readonly Dictionary<Guid, BaseAlertDescriptor> _alerts = new Dictionary<Guid, BaseAlertDescriptor>();

        /// <summary>
        /// Shared scheduler on which every per-alert task is queued.
        /// </summary>
        private readonly AlertTaskScheduler _scheduler;

        #endregion

        #region Constructors and Destructors

        protected BaseAlertsService(Guid projectId, AutoSession session, AlertTaskScheduler scheduler)
        {
            _projectId = projectId;
            _session = session;
            this._scheduler = scheduler;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Processes the due alerts of this type; with an alert id, only that alert.
        /// </summary>
        public void ProcessAlerts(DateTime now, Guid alertId = default(Guid))
        {
            try
            {
                ProjectStorageHolder projectStorage = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(_session.SessionId, _projectId));

                // Keeps only documents of this service's type, and with a non-empty alertId only
                // that one. ToDictionary throws on a repeated id; the outer catch logs it and no
                // alert is queued in that call.
                var alerts = DocumentsHelper.Alerts(projectStorage.Work).Where(alert => alert.AlertType == GetAlertType() && (alertId == Guid.Empty || alert.Id == alertId)).ToDictionary(alert => alert.Id);

                foreach (var pair in alerts)
                {
                    var guid = pair.Key;
                    var alert = pair.Value;

                    // The last-modified time is the only change signal. When it matches the cached
                    // value, the descriptor and its advanced StartTime are kept.
                    DateTime lastModificationTime = projectStorage.Work.GetLastModifiedTime(guid, alert.Category);
                    BaseAlertDescriptor descriptor;
                    if (_alerts.TryGetValue(guid, out descriptor))
                    {
                        // A changed document gets a new descriptor whose StartTime is recalculated
                        // from StartFrom. If building it fails, the alert leaves the cache and is
                        // tried again as new on the next pass.
                        if (lastModificationTime != descriptor.LastModificationTime)
                        {
                            BaseAlertDescriptor newDescriptor = CreateAlertDescriptor(alert, lastModificationTime, now);
                            if (newDescriptor != null)
                            {
                                _alerts[guid] = newDescriptor;
                            }
                            else
                            {
                                _alerts.Remove(guid);
                            }

                            AlertDistributionLog.Logger.InfoFormat(
                                "Alert '{0}'(ID = '{1}') was modified and reloaded; old modification date = '{2}'; new modification date = '{3}'", 
                                alert.Name, 
                                guid, 
                                descriptor.LastModificationTime, 
                                lastModificationTime);
                        }
                    }
                    else
                    {
                        BaseAlertDescriptor newDescriptor = CreateAlertDescriptor(alert, lastModificationTime, now);
                        // A null descriptor is not cached, so the alert is attempted again on each
                        // later pass.
                        if (newDescriptor != null && !_alerts.ContainsKey(guid))
                        {
                            _alerts.Add(guid, newDescriptor);
                        }

                        AlertDistributionLog.Logger.InfoFormat("Added new alert '{0}'(ID = '{1}')", alert.Name, guid);
                    }
                }

                var idsToRemove = new List<Guid>();
                foreach (var pair in _alerts)
                {
                    var guid = pair.Key;
                    // Only a full pass (alertId empty) drops alerts whose documents are gone; a
                    // single-alert call leaves other cache entries alone.
                    if (alertId == Guid.Empty && !alerts.ContainsKey(guid))
                    {
                        idsToRemove.Add(guid);

                        AlertDistributionLog.Logger.InfoFormat(
                            "Alert '{0}'(ID = '{1}') was deleted", 
                            pair.Value.Document.Name, 
                            guid);
                    }
                }

                // Removed after the loop because a Dictionary cannot be changed while it is
                // enumerated.
                foreach (var id in idsToRemove)
                {
                    _alerts.Remove(id);
                }

                // Every matching cached alert is queued on each pass whether it is due or not;
                // TimerCallback checks StartTime.
                foreach (var pair in _alerts.Where(pair => alertId == Guid.Empty || pair.Key == alertId))
                {
                    BaseAlertDescriptor descriptor = pair.Value;
                    // The task runs on the shared scheduler and ProcessAlerts returns without
                    // waiting for it. descriptor is a per-iteration local, so each task captures
                    // its own alert.
                    Task.Factory.StartNew(() =>
                    {
                        this.TimerCallback(descriptor, now);
                    }, CancellationToken.None, TaskCreationOptions.None, this._scheduler);
                }
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error("Alert service error", ex);
            }
        }

        /// <summary>
        /// After this, the next ProcessAlerts treats every alert as new and rebuilds its StartTime
        /// from StartFrom.
        /// </summary>
        public void Clear()
        {
            _alerts.Clear();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Id is reset to Guid.Empty so the message is saved as a new object. Escalation fields are
        /// set only when an escalation duration is configured.
        /// </summary>
        /// <summary>
        /// Parameters of a web service call made for an alert message: the alert, its project,
        /// severity, text and moment (subclasses add their data).
        /// </summary>
        protected virtual List<WSCallFieldParam> GetAlertMessageParams(BaseAlertMessage alertMessage, BaseAlertDescriptor aAlert)
        {
            // Values are strings; Moment uses the round-trip "o" format.
            return new List<WSCallFieldParam>
            {
                new WSCallFieldParam("AlertId", alertMessage.AlertId.ToString()),
                new WSCallFieldParam("AlertName", aAlert.Document.Name),
                new WSCallFieldParam("ProjectId", alertMessage.ProjectId.ToString()),
                new WSCallFieldParam("Severity", alertMessage.Severity.ToString()),
                new WSCallFieldParam("Message", alertMessage.Name),
                new WSCallFieldParam("Description", alertMessage.Description),
                new WSCallFieldParam("Moment", alertMessage.Moment.ToString("o"))
            };
        }

        protected void FillBaseFields(BaseAlertMessage newAlert, BaseAlertDescriptor aAlert)
        {
            newAlert.Id = Guid.Empty;
            newAlert.AlertId = aAlert.Document.Id;
            newAlert.ProjectId = _projectId;
            newAlert.Moment = DateTime.Now;
            
            if (aAlert.Document.EscalationDuration != DateTimeDuration.Empty)
            {
                // For example, a Moment of 10:00 with a two-hour escalation duration gives an
                // EscalationTime of 12:00.
                newAlert.EscalationTime = TimeIntervalUtils.AddDateTimeDuration(
                    newAlert.Moment, aAlert.Document.EscalationDuration);
                newAlert.EscalationRoles = aAlert.Document.EscalationToRoles;
                newAlert.EscalationEmails = aAlert.Document.EscalationToAddresses;
                newAlert.EscalationService = aAlert.Document.EscalationService;
            }
            
            newAlert.Name = aAlert.AlertMessageText;
            newAlert.Description = aAlert.Document.Description;
            newAlert.State = EAlertStatus.New;
            newAlert.Severity = aAlert.Document.Severity;
            newAlert.DeliverToRoles = aAlert.Document.DeliverToRoles;
            // Recipients are resolved after the fields above are set, so GetEmailsForAlert
            // receives a message that already carries its alert, project, severity and escalation
            // data.
            newAlert.EMailSettings = new EMailSettings(GetEmails(aAlert.Document, newAlert), "You have a new alert message.", null);
            newAlert.SendRecordData = aAlert.Document.SendRecordData;
        }

        /// <summary>
        /// Used for alert types whose descriptor is a BaseObjectAlertDescriptor. Each object it
        /// returns becomes one message through CreateAlertMessage, and the set is saved as a group.
        /// Any other descriptor type makes the cast throw.
        /// </summary>
        protected void ProcessAlertForRecordsAndProcesses(object aAlert)
        {
            var alertDescriptor = (BaseObjectAlertDescriptor)aAlert;
            List<object> filteredObjects = alertDescriptor.GetObjects();

            AlertDistributionLog.Logger.InfoFormat(
                "Found {0} objects according to the alert '{1}';", filteredObjects.Count, alertDescriptor.Document.Name);

            // Select is lazy, so messages are built while SaveAlertMessages enumerates the
            // sequence.
            this.SaveAlertMessages(
                alertDescriptor, 
                filteredObjects.Select(obj => this.CreateAlertMessage(alertDescriptor, obj)));
        }

        private List<string> GetEmails(BaseAlertDocument alert, BaseAlertMessage newAlertMessage)
        {
            // Without a DeliverService, no owner-derived recipients are added.
            return !string.IsNullOrEmpty(alert.DeliverService)
                       ? AlertOwnerService.Instance.GetEmailsForAlert(newAlertMessage)
                       : new List<string>();
        }

        protected void SaveAlertMessages(BaseAlertDescriptor alertDescriptor, IEnumerable<BaseAlertMessage> alertMessages)
        {
            // An empty sequence saves nothing and skips the group lookup.
            if (!alertMessages.Any())
            {
                return;
            }

            var oldAlertMessages = new Dictionary<object, List<BaseAlertMessage>>();
            // With HasCheck, the existing messages stored under the alert document's id are
            // indexed by the descriptor's key. CheckAlert can then compare each new message with
            // the earlier ones that share its key.
            if (alertDescriptor.HasCheck)
            {
                IEnumerable<BaseAlertMessage> groupAlerts =
                    ServiceProvider.Instance.LoginService.GetObject<GroupAlertMessage>(
                        this._session.SessionId, 
                        alertDescriptor.Document.Id).AlertMessages;
                foreach (BaseAlertMessage alert in groupAlerts)
                {
                    object key = alertDescriptor.GetAlertMessageKey(alert);
                    // Several earlier messages can share one key, so each key holds a list created
                    // on first use.
                    oldAlertMessages.GetOrAdd(key, () => new List<BaseAlertMessage>()).Add(alert);
                }
            }

            List<BaseAlertMessage> newAlertMessages =
                alertMessages.Where(
                    newAlertMessage => alertDescriptor.CheckAlert(newAlertMessage, oldAlertMessages)).ToList();

            AlertDistributionLog.Logger.InfoFormat(
                "Saving {0} alert messages according to the alert '{1}';", 
                newAlertMessages.Count, 
                alertDescriptor.Document.Name);

            // When CheckAlert rejects every message, nothing is written. Otherwise all accepted
            // messages go out in one GroupAlertMessage addressed to the document's
            // DeliverToAddresses.
            if (newAlertMessages.Count > 0)
            {
                ServiceProvider.Instance.LoginService.SaveObject(
                    this._session.SessionId, 
                    new GroupAlertMessage
                        {
                            AlertMessages = newAlertMessages, 
                            DeliveryAdresses = alertDescriptor.Document.DeliverToAddresses
                        });
            }
        }

        /// <summary>
        /// Returns null on any exception from the subclass constructor or the start-time
        /// calculation; ProcessAlerts treats null as not cacheable.
        /// </summary>
        private BaseAlertDescriptor CreateAlertDescriptor(BaseAlertDocument aAlert, DateTime aLastModificationTime, DateTime now)
        {
            try
            {
                BaseAlertDescriptor alertDescriptor = this.CreateNewDescriptor(aAlert, aLastModificationTime);

                // StartFrom is the anchor of the schedule grid that the loop below steps along.
                alertDescriptor.StartTime = aAlert.StartFrom;
                // Moves StartTime to the first point at or after now, on the StartFrom +
                // k*CheckInterval grid. For example, StartFrom 08:00, interval 1h and now 10:30
                // give 11:00. An interval that does not advance StartTime leaves it at StartFrom.
                while (alertDescriptor.StartTime < now)
                {
                    DateTime nextStartTime = TimeIntervalUtils.AddDateTimeDuration(alertDescriptor.StartTime, aAlert.CheckInterval);
                    if (nextStartTime <= alertDescriptor.StartTime)
                    {
                        break;
                    }

                    alertDescriptor.StartTime = nextStartTime;
                }

                AlertDistributionLog.Logger.InfoFormat(
                    "New alert: {0}; Start time: {1}; Interval: {2}",
                    alertDescriptor.Document.Name,
                    alertDescriptor.StartTime, 
                    aAlert.CheckInterval);

                return alertDescriptor;
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error(
                    string.Format("Alert '{0}' initialization failed", aAlert.Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Runs on the scheduler. A descriptor that is not yet due is left untouched. A due one is
        /// processed, and its StartTime moves on by one CheckInterval even when processing throws.
        /// </summary>
        private void TimerCallback(BaseAlertDescriptor aAlert, DateTime now)
        {
            if (aAlert.StartTime <= now)
            {
                AlertDistributionLog.Logger.InfoFormat("Processing alert {0}...", aAlert.Document.Name);

                try
                {
                    this.ProcessAlert(aAlert);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    AlertDistributionLog.Logger.Error(
                        string.Format("Error during processing alert '{0}'", aAlert.Document.Name), exception);
                }

                // Exactly one step per call. With StartTime 11:00, a one-hour interval and now
                // 14:10, StartTime becomes 12:00, and the alert is processed again on each
                // following pass until StartTime passes now.
                aAlert.StartTime = TimeIntervalUtils.AddDateTimeDuration(
                    aAlert.StartTime, aAlert.Document.CheckInterval);

                AlertDistributionLog.Logger.InfoFormat(
                    "New alert: {0}; Start time: {1};",
                    aAlert.Document.Name,
                    aAlert.StartTime);
            }
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Selects which alert documents this service handles.
        /// </summary>
        protected abstract EAlertType GetAlertType();

        /// <summary>
        /// Builds the type-specific descriptor; any exception it throws makes CreateAlertDescriptor
        /// return null.
        /// </summary>
        protected abstract BaseAlertDescriptor CreateNewDescriptor(BaseAlertDocument aAlert, DateTime aLastModificationTime);

        /// <summary>
        /// Runs one due alert; the descriptor arrives as object and each subclass casts it to its
        /// own type.
        /// </summary>
        protected abstract void ProcessAlert(object aAlertDescriptor);

        /// <summary>
        /// Builds one message per filtered object for ProcessAlertForRecordsAndProcesses.
        /// </summary>
        protected abstract BaseAlertMessage CreateAlertMessage(BaseAlertDescriptor aAlert, Object aFilteredObject);

        #endregion
    }
}
