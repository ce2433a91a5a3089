/*
 * Handles record alerts on top of the shared alert-service base. Each record alert document is
 * wrapped in a descriptor that carries the project and session. Processing is handed to the base
 * routine shared with process alerts. Each record that passes the alert's check becomes a message
 * holding the record's time and fields. Those fields are then appended as extra parameters when
 * the message is sent as a web-service call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs;
using WcfDataService.Code.AlertsDistribution.Code;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Threads
{
    internal class RecordAlertsService : BaseAlertsService
    {
        #region construction
        internal RecordAlertsService(Guid projectId, AutoSession session,
                                     AlertTaskScheduler scheduler)
            : base(projectId, session, scheduler)
        {
        }
        #endregion

        #region overrides of base members/methods
        protected override BaseAlertDescriptor CreateNewDescriptor(BaseAlertDocument aAlert, 
                                                                            DateTime aLastModificationTime)
        {
            // The cast requires the document to be a RecordAlertDocument; any other document type
            // throws InvalidCastException here.
            return new RecordAlertDescriptor((RecordAlertDocument)aAlert, aLastModificationTime, _projectId, _session);
        }

        protected override void ProcessAlert(object aAlertDescriptor)
        {
            ProcessAlertForRecordsAndProcesses(aAlertDescriptor);
        }

        protected override BaseAlertMessage CreateAlertMessage(BaseAlertDescriptor aAlert, object aFilteredObject)
        {
            // The filtered object must be a RecordFilteredByAlertCheck, otherwise the cast throws.
            RecordFilteredByAlertCheck recordFilteredByAlert = (RecordFilteredByAlertCheck) aFilteredObject;
            var result = new RecordAlertMessage();
            result.RecordTime = recordFilteredByAlert.Moment;
            result.Fields = recordFilteredByAlert.RecordFields;
            result.ApplyDescriptionPattern(aAlert.Document.Description);
            FillBaseFields(result, aAlert);
            return result;
        }

        protected override List<WSCallFieldParam> GetAlertMessageParams(BaseAlertMessage alertMessage, BaseAlertDescriptor aAlert)
        {
            // Each record field yields one name/value parameter using the field's string
            // representation, so a record with three fields adds three parameters.
            var fields = ((RecordAlertMessage) alertMessage).Fields.Select(field => new WSCallFieldParam {
                    Name = field.Name,
                    Value = field.GetStringRepresentation()
                }
             );
            // Base parameters come first and the record field parameters follow in field order.
            return base.GetAlertMessageParams(alertMessage, aAlert).Concat(fields).ToList();
        }

        protected override EAlertType GetAlertType()
        {
            return EAlertType.Record;
        }
        #endregion
    }
}
