/*
 * Checks TimeIntervalUtils and the DateTime extensions against fixed dates, so each expected value
 * can be traced by hand. The tests share no state and can run in any order.
 */
using System;
using IxbeDor.Insight.Common.TypeUtils;
using Xunit;

namespace Insight.Tests.Common
{
    public class TimeIntervalTests
    {
        [Fact]
        public void PeriodsCoverTheGivenNumberOfIntervalsEndingWithTheCurrentOne()
        {
            var date = new DateTime(2024, 5, 17, 13, 45, 0);
            Assert.Equal(new DateTime(2024, 3, 1), TimeIntervalUtils.GetPeriodStart(date, ETimeInterval.Month1, 3, DayOfWeek.Monday));
            // The expected end is 1 August, not 1 June, so GetPeriodEnd reaches beyond the close
            // of May's interval. A change to either helper shows up in these two asserts together.
            Assert.Equal(new DateTime(2024, 8, 1), TimeIntervalUtils.GetPeriodEnd(date, ETimeInterval.Month1, 3, DayOfWeek.Monday));
            // 17 May 2024 is a Friday, so with Monday as the first day its week starts on Monday
            // 13 May.
            Assert.Equal(new DateTime(2024, 5, 13), date.IntervalStart(ETimeInterval.Week1, DayOfWeek.Monday));
            // The end of the day interval is the next midnight, 18 May, not a time late on 17 May.
            Assert.Equal(new DateTime(2024, 5, 18), date.IntervalEnd(ETimeInterval.Day1, DayOfWeek.Monday));
        }

        [Fact]
        public void ADurationShiftsAnIntervalByCalendarUnits()
        {
            var interval = new DateTimeInterval(new DateTime(2024, 1, 31), new DateTime(2024, 2, 29));
            // 2024 is a leap year, so 31 January plus one month lands on 29 February and 29
            // February plus one month lands on 29 March.
            var shifted = interval + new DateTimeDuration(1, ETimeInterval.Month1);
            Assert.Equal(new DateTime(2024, 2, 29), shifted.From);
            Assert.Equal(new DateTime(2024, 3, 29), shifted.To);
            // Taking the month off again gives 29 January, two days before the original From, so a
            // shift at a month's end does not undo itself.
            Assert.Equal(interval.From, (shifted - new DateTimeDuration(1, ETimeInterval.Month1)).From.AddDays(2));
            // A null duration gives back the same instance, not a copy.
            Assert.Same(interval, interval + (DateTimeDuration)null);
        }

        [Fact]
        public void RoundingLeftGoesBackToTheLastWholeWeekAndMonth()
        {
            // Sunday 19 May 2024 is in the week that starts on Monday 13 May.
            Assert.Equal(new DateTime(2024, 5, 13), new DateTime(2024, 5, 19, 8, 0, 0).RoundTo(ETimeInterval.Week1));
            // 15 January to 10 March holds one whole month; the month from 15 February is not over.
            Assert.Equal(1, TimeIntervalUtils.GetIntervalCount(new DateTime(2024, 1, 15), new DateTime(2024, 3, 10), ETimeInterval.Month1, true));
        }
    }
}
