/*
 * Turns process instances matched by an alert into ProcessAlertMessage objects by overriding the
 * hooks of BaseAlertsService. It builds a ProcessAlertDescriptor for each alert document, hands
 * matching to the shared record-and-process routine, and maps each matched process onto a message
 * reported as EAlertType.Process.
 */
using System;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.Common;
using WcfDataService.Code.AlertsDistribution.Code;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Threads
{
    /// <summary>
    /// Builds process alert messages from process instances that match an alert, reported as
    /// EAlertType.Process.
    /// </summary>
    internal class ProcessAlertsService : BaseAlertsService
    {
        internal ProcessAlertsService(Guid projectId, AutoSession session,
                                      AlertTaskScheduler scheduler) :
            base(projectId, session, scheduler)
        {
        }

        protected override BaseAlertDescriptor CreateNewDescriptor(BaseAlertDocument aAlert,
                                                                   DateTime aLastModificationTime)
        {
            // The cast requires a ProcessAlertDocument; any other document type throws
            // InvalidCastException here.
            return new ProcessAlertDescriptor((ProcessAlertDocument)aAlert, aLastModificationTime, _projectId, _session);
        }

        protected override void ProcessAlert(object aAlertDescriptor)
        {
            ProcessAlertForRecordsAndProcesses(aAlertDescriptor);
        }

        protected override BaseAlertMessage CreateAlertMessage(BaseAlertDescriptor aAlert, object aFilteredObject)
        {
            // The filtered object must be a ProcessFilteredByAlertCheck, so this override pairs
            // only with process descriptors.
            var filteredRecord = (ProcessFilteredByAlertCheck)aFilteredObject;
            var alertToSend = new ProcessAlertMessage();
            // The instance id comes from the matched row, while ProcessId comes from the alert
            // document, so the message carries both.
            alertToSend.ProcessInstanceId = filteredRecord.ProcessID;
            alertToSend.ProcessId = ((ProcessAlertDocument)aAlert.Document).ProcessId;
            alertToSend.Fields = filteredRecord.VariablesWithNames;
            alertToSend.ApplyDescriptionPattern(aAlert.Document.Description);

            FillBaseFields(alertToSend, aAlert);

            return alertToSend;
        }

        protected override EAlertType GetAlertType()
        {
            return EAlertType.Process;
        }
    }
}
