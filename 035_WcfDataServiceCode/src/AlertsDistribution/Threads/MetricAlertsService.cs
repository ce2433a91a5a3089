/*
 * Handles metric-type alerts. For a due alert it builds a time window ending at a period boundary
 * computed from the alert's interval and the session's first day of week. It then asks the
 * descriptor for metric rows in that window and turns each row into a MetricAlertMessage. The list
 * goes to SaveAlertMessages, which may filter it against earlier messages and stores the rest as
 * one group. The overridden object-based CreateAlertMessage only throws; messages come from the
 * private overload instead.
 */
namespace WcfDataService.Code.AlertsDistribution.Threads
{
    using System;
    using System.Collections.Generic;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.AlertMessages;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.Alerts;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;

    using WcfDataService.Code.AlertsDistribution.Code;
    using WcfDataService.Code.ReportGenerator;

    internal class MetricAlertsService : BaseAlertsService
    {
        #region Constructors and Destructors

        internal MetricAlertsService(Guid projectId, AutoSession session, AlertTaskScheduler scheduler) : base(projectId, session, scheduler)
        {
        }
        #endregion

        #region Methods

        protected override BaseAlertDescriptor CreateNewDescriptor(BaseAlertDocument aAlert, DateTime aLastModificationTime)
        {
            return new MetricAlertDescriptor((MetricAlertDocument)aAlert, aLastModificationTime, this._projectId, this._session);
        }

        protected override BaseAlertMessage CreateAlertMessage(BaseAlertDescriptor aAlert, Object aFilteredObject)
        {
            // should not be used for Metric triggers
            throw new NotImplementedException("Should not be used for Metrics triggers");
        }

        protected override EAlertType GetAlertType()
        {
            return EAlertType.Metric;
        }

        /// <summary>
        /// Each call reads its own DateTime.Now, so the window is based on when the task runs, not
        /// on the pass time used for the due check.
        /// </summary>
        protected override void ProcessAlert(object aAlertDescriptor)
        {
            DateTime now = DateTime.Now;
            var alertDescriptor = (MetricAlertDescriptor)aAlertDescriptor;

            // Before StartFrom nothing is queried or saved.
            if (now < alertDescriptor.Document.StartFrom)
            {
                return;
            }

            var filteredMetrics = new List<BaseAlertMessage>();

            var document = ServiceProvider.Instance.LoginService.GetSessionDocuments(this._session.Session);

            // toDate starts as the period start that NearestStartTime returns for now, using the
            // alert's interval and the session's first day of week.
            DateTime toDate =
                TimeIntervalUtils.NearestStartTime(
                    now, alertDescriptor.AlertDocument.Interval, document.DateTimeFormat.FirstDayOfWeek);

            // When UsePreviousInterval is false, toDate is moved to the end of the one period
            // starting there, so that period is included. When it is true, the window stops at
            // that period start.
            if (!alertDescriptor.AlertDocument.UsePreviousInterval)
            {
                toDate = TimeIntervalUtils.GetPeriodEndByPeriodStart(toDate, alertDescriptor.AlertDocument.Interval, 1);
            }

            var fromDate = alertDescriptor.GetFromDateTime(now);

            // A fromDate later than toDate queries nothing, so the empty list makes
            // SaveAlertMessages return at once.
            if (fromDate <= toDate)
            {
                var interval = new DateTimeInterval(fromDate, toDate);
                foreach (RowData rowData in alertDescriptor.GetMetricValues(interval))
                {
                    // Row layout: cell 0 holds the metric value, and cell 1 holds the comparison
                    // value that is read only when CompareType is not Value. Scope cell 0 holds
                    // the row's interval, and scope cell 1 holds the dimension, read only when
                    // HasScope.
                    var kpiValue = new Operand(rowData.Cells[0].RawResult);
                    // With CompareType Value, the configured Value is the comparison base for
                    // every row.
                    var kpiValueToCompare = alertDescriptor.AlertDocument.CompareType == EAlertCompareType.Value ? (Object)alertDescriptor.AlertDocument.Value : rowData.Cells[1].RawResult;
                    var metricInterval = (DateTimeInterval)rowData.ScopeCells[0].RawResult;

                    string scope = null;
                    string scopeName = null;

                    if (alertDescriptor.AlertDocument.HasScope)
                    {
                        scope = rowData.ScopeCells[1].Id;
                        scopeName = rowData.ScopeCells[1].Value;
                    }

                    filteredMetrics.Add(this.CreateAlertMessage(alertDescriptor, kpiValue, kpiValueToCompare, scope, scopeName, metricInterval));
                }
            }

            this.SaveAlertMessages(alertDescriptor, filteredMetrics);
        }

        private MetricAlertMessage CreateAlertMessage(MetricAlertDescriptor aAlertDescriptor, Object aKPIValue,  Object aKPIValueToCompare, String aScope, String aScopeName, DateTimeInterval aInterval)
        {
            // IsTotal is true for rows without a scope. MarginValue 5 becomes "5%" and 0 becomes
            // empty. BaseValue is the comparison value followed by CompareValueDescription, or
            // just the description when the value is null.
            var newAlert = new MetricAlertMessage
                               {
                                   IsTotal = aScope == null,
                                   MetricName = aAlertDescriptor.MetricSettingName,
                                   MarginValue =
                                       aAlertDescriptor.AlertDocument.MarginValue != 0d
                                           ? string.Format(
                                               "{0}%",
                                               aAlertDescriptor.AlertDocument.MarginValue)
                                                 : string.Empty,
                                   Operator = aAlertDescriptor.AlertDocument.Operator,
                                   BaseValue =
                                       string.Format(
                                           "{0}{1}",
                                           aKPIValueToCompare != null ? aKPIValueToCompare.ToString() : "",
                                           aAlertDescriptor.CompareValueDescription),
                                   Dimension =
                                       {
                                           ID = aScope,
                                           Name = aScopeName,
                                           Value = ValueFormatAssistant.FormatValueByDefault(aKPIValue), 
                                           FilterId = aAlertDescriptor.FilterId
                                       },
                                   IntervalStartTime = aInterval.From,
                                   IntervalEndTime = aInterval.To
                               };
            
            // FillBaseFields runs last and adds the shared fields (ids, moment, severity,
            // escalation, recipients) on top of the metric-specific ones.
            this.FillBaseFields(newAlert, aAlertDescriptor);
            return newAlert;
        }

        #endregion
    }
}
