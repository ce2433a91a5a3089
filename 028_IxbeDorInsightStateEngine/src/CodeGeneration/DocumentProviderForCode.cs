/*
 * Keeps one static, replaceable map from calendar names to calendars, shared by all callers, and
 * returns a calendar by name; Calendars must be assigned before GetCalendar is used.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.StateEngine.CodeGeneration
{
    public class DocumentProviderForCode
    {
        private static Dictionary<string, CustomCalendar> _calendars;

        public static Dictionary<string, CustomCalendar> Calendars
        {
            get { return _calendars; }
            set { _calendars = value; }
        }

        public static CustomCalendar GetCalendar(string name)
        {
            // Checking first turns a missing name into an exception whose message names the
            // calendar.
            if (Calendars.ContainsKey(name))
            {
                return Calendars[name];
            }
            else
            {
                throw new Exception(String.Format("Can`t find calendar with name {0}", name));
            }
        }
    }
}
