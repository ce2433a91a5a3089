/*
 * Turns custom records matched by an alert into RecordAlertMessage objects, filling the same
 * BaseAlertsService hooks as the process variant. It differs in three places: it uses
 * RecordAlertDescriptor, it reads RecordFilteredByAlertCheck rows, and it reports under
 * EAlertType.CustomRecordAlert.
 */
using System;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.Common;
using WcfDataService.Code.AlertsDistribution.Code;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Threads
{
    internal class RecordAlertsService : BaseAlertsService
    {
        internal RecordAlertsService(Guid projectId, AutoSession session,
                                     AlertTaskScheduler scheduler) :
            base(projectId, session, scheduler)
        {
        }

        protected override BaseAlertDescriptor CreateNewDescriptor(BaseAlertDocument aAlert,
                                                                   DateTime aLastModificationTime)
        {
            // The cast requires a RecordAlertDocument; any other document type throws
            // InvalidCastException.
            return new RecordAlertDescriptor((RecordAlertDocument)aAlert, aLastModificationTime, _projectId, _session);
        }

        protected override void ProcessAlert(object aAlertDescriptor)
        {
            ProcessAlertForRecordsAndProcesses(aAlertDescriptor);
        }

        protected override BaseAlertMessage CreateAlertMessage(BaseAlertDescriptor aAlert, object aFilteredObject)
        {
            var filteredRecord = (RecordFilteredByAlertCheck)aFilteredObject;
            var alertToSend = new RecordAlertMessage();
            // The message time is the matched record's Moment, not the time the alert is sent.
            alertToSend.RecordTime = filteredRecord.Moment;
            alertToSend.Fields = filteredRecord.RecordFields;
            alertToSend.ApplyDescriptionPattern(aAlert.Document.Description);

            FillBaseFields(alertToSend, aAlert);

            return alertToSend;
        }

        protected override EAlertType GetAlertType()
        {
            return EAlertType.CustomRecordAlert;
        }
    }
}
