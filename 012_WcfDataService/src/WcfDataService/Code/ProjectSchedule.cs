/*
 * Presents a project definition as an IScheduling polling schedule. Its name joins the project
 * name and plan name, and its interval is counted in whole minutes.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace WcfDataService.Code
{
    internal class ProjectSchedule : IScheduling
    {
        public ProjectSchedule(ProjectDefinition project, long interval, string planName)
        {
            Id = project.Id;
            Name = string.Format("{0} {1}", project.Name, planName);
            // The interval arrives in milliseconds and is truncated to whole minutes. For example,
            // 90000 ms gives 1.5 minutes, which is cast to 1, and anything under 60000 ms gives 0.
            Interval = new DateTimeDuration((int)TimeSpan.FromMilliseconds(interval).TotalMinutes, ETimeInterval.Minute1);
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid ParentId { get; set; }
        public string OwnerId { get; set; }
        public string DocumentDescription { get; set; }
        public DateTimeDuration Interval { get; set; }
        public bool Scheduled { get { return true; } }
        public Scheduling Scheduling
        {
            // A new object is built from Interval on each read, so edits to the returned object do
            // not reach this schedule.
            get { return new Scheduling { SheduleType = SchedulingType.Polling, IntervalType = Interval.IntervalType, IntervalValue = Interval.IntervalCount }; }
            // Only the interval is kept; the schedule stays polling.
            set { Interval = new DateTimeDuration(value.IntervalValue, value.IntervalType); }
        }
    }
}
