/*
 * Checks that scheduler data survives its wire and XML forms. A task with its job settings is
 * turned into bytes and rebuilt as a command, and job settings are reloaded from their own XML.
 */
using System;
using System.Text;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class SchedulerCommandTests
    {
        [Fact]
        public void ATaskWithItsJobCrossesTheWire()
        {
            var settings = new JobSettings(true, Guid.NewGuid()) { ProjectName = "Sales" };
            settings.EventNames.Add("Orders");
            settings.Filters.Add(new DataLoadFilter("Region", "North"));
            var task = new TaskItem(settings, "Nightly", new DateTime(2024, 3, 1, 2, 0, 0), Guid.NewGuid()) { TenantId = "t1" };

            var bytes = CommunicationUtils.CreateString(task);
            // GetCommandLength must read, from the bytes themselves, the same length the whole
            // message actually has.
            Assert.Equal(bytes.Length, CommunicationUtils.GetCommandLength(bytes));
            var back = Assert.IsType<TaskItem>(CommunicationUtils.CreateCommand(Encoding.UTF8.GetString(bytes)));
            // The four plain fields are compared as one array, so a failure shows all of them at
            // once.
            Assert.Equal(new object[] { task.ProjectId, "Nightly", "t1", task.ExecutedTime }, new object[] { back.ProjectId, back.PlanName, back.TenantId, back.ExecutedTime });
            Assert.Equal("Orders", Assert.Single(back.Settings.EventNames));
            Assert.Equal("Region: North", Assert.Single(back.Settings.Filters).ToString());
        }

        [Fact]
        public void AJobWhoseNamesHoldXmlCharactersLoadsBackFromItsXml()
        {
            // The names hold an ampersand, angle brackets and a double quote, each of which must
            // be escaped in XML and restored when read back.
            var settings = new JobSettings(false, Guid.NewGuid()) { ProjectName = "R&D <2024>", UserName = "O\"Neil" };

            var back = new JobSettings(settings.ToXML());

            Assert.Equal(new[] { "R&D <2024>", "O\"Neil" }, new[] { back.ProjectName, back.UserName });
        }
    }
}
