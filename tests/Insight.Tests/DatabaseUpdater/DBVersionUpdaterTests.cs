/*
 * Checks the database updater in two ways. Against a real test database, the shipped scripts
 * create a database at version "0" and the updater's Simple calls bring it to the version
 * DBVersion names. Against XML documents wrapped in XMLContainer objects, single update-script
 * steps rewrite one element or attribute. The project database test keeps the order the updaters
 * need: first the admin database, whose storage goes into every UpdaterContext, then the
 * repository database, whose storage the deploy update also takes. The XML tests build containers
 * with Container and read the result back by parsing the container's bytes with Root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.DatabaseUpdater
{
    public class DBVersionUpdaterTests : IDisposable
    {
        /// <summary>
        /// Created with each instance of the class, which xUnit makes once per fact, so no test
        /// sees another test's tables.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void AdminDatabaseIsUpdatedToTheCurrentVersionOnceAsTheInstallerDoes()
        {
            // As the install manager: the admin tables from the shipped script, then the update.
            ConnectionManager.CreateInsightDBFromScript(_database.Connection, _database.Name, false);
            // Right after the shipped script the version reads "0"; it reaches the current version
            // only once the updater has run.
            Assert.Equal("0", DBVersion.GetCurrentVersion(_database.Connection));

            // The first call reports true because it applied updates. The second call below must
            // report false and leave the table count unchanged, so an admin database already at
            // the current version is not updated twice.
            Assert.True(DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection));
            Assert.Equal(DBVersion.InsightDBVersion, DBVersion.GetCurrentVersion(_database.Connection));

            // Counts the tables in the connection's current schema, for comparison after the
            // second, idle update.
            var tables = _database.Scalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()");
            Assert.False(DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection));
            Assert.Equal(DBVersion.InsightDBVersion, DBVersion.GetCurrentVersion(_database.Connection));
            Assert.Equal(tables, _database.Scalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()"));
        }

        [Fact]
        public void ProjectDatabasesAreUpdatedToTheCurrentVersionAsTheServiceDoes()
        {
            // The admin database as the service makes it: the shipped script, then the updater.
            ConnectionManager.CreateInsightDBFromScript(_database.Connection, _database.Name, false);
            DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection);
            using (var project = new TestDatabase())
            using (var admin = new InsightDirectDocumentStorage(_database.Connection))
            {
                ConnectionManager.CreateDBFromScript(project.Connection, project.Name, false, true);
                // The repository update needs the admin storage in its context; it must reach the
                // version that GetVersionByType gives for the repository type.
                Assert.True(DBVersionUpdater.SimpleUpdateRepositoryBase(Guid.NewGuid(), project.Connection, new UpdaterContext(new AdministratorUser(), admin)));
                Assert.Equal(DBVersion.GetVersionByType(EDBType.RepositoryDb), DBVersion.GetCurrentVersion(project.Connection));

                using (var data = new TestDatabase())
                using (var repository = new DirectDocumentStorage(project.Connection))
                {
                    // The data database is made with the last script argument false, unlike the
                    // repository's true. It is then updated with a context that holds both the
                    // admin storage and the repository storage.
                    ConnectionManager.CreateDBFromScript(data.Connection, data.Name, false, false);
                    Assert.True(DBVersionUpdater.SimpleUpdateDeployBase(Guid.NewGuid(), data.Connection, new UpdaterContext(new AdministratorUser(), admin, repository)));
                    Assert.Equal(DBVersion.DeployDBVersion, DBVersion.GetCurrentVersion(data.Connection));
                }
            }
        }

        /// <summary>
        /// Wraps the XML in a document container under a fresh id, with the category used as both
        /// category and name, so a step can be called on a one-item list.
        /// </summary>
        private static XMLContainer Container(string category, string xml)
        {
            return new XMLContainer(new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(), category, category, false), Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>
        /// Decodes the container's current bytes to XML and returns the root, so each assert sees
        /// what a step wrote back.
        /// </summary>
        private static XElement Root(XMLContainer container) => XDocument.Parse(XMLContainer.GetXmlDocument(container.Container)).Root;

        [Fact]
        public void BookmarkSnapshotViewKeepsTheEditsOfEveryStep()
        {
            // A bookmark snapshot's view is the RootView element of its document; each update step sets it again.
            var data = Encoding.UTF8.GetBytes("<BookmarkSnapshot><RootView><Title>old</Title></RootView></BookmarkSnapshot>");
            // The last argument names RootView as the element that SetXML replaces. The assert
            // reads the first RootView element, so it passes only if the second call replaced the
            // earlier view.
            var snapshot = new XMLContainer(new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(), "BookmarkSnapshot", "Snapshot", false), data), "RootView");

            snapshot.SetXML("<RootView><Title>first</Title></RootView>");
            snapshot.SetXML("<RootView><Title>second</Title></RootView>");

            Assert.Equal("second", Root(snapshot).Element("RootView").Element("Title").Value);
        }

        [Fact]
        public void SaveLastEventTimeAsFromBecomesTheEnumValue()
        {
            // A true flag under Scheduler; the step must turn it into the enum name
            // LastRecordTime.
            var config = Container("SolutionConfigDocument", "<SolutionConfiguration><Scheduler><SaveLastEventTimeAsFrom>true</SaveLastEventTimeAsFrom></Scheduler></SolutionConfiguration>");

            new XmlUpdateScript().ChangeSaveLastEventTimeAsFromToEnum(new List<XMLContainer> { config });

            Assert.Equal("LastRecordTime", Root(config).Element("Scheduler").Element("SaveLastEventTimeAsFrom").Value);
        }

        [Fact]
        public void TimeFieldAfterAnOverwritingItemIsFlagged()
        {
            // The record names its time field through TimeDimensionId, and the amount item before
            // that field overwrites; the step must give the time item OverwriteField="true" as
            // well.
            var record = Container("Record", "<Record TimeDimensionId=\"time\"><Items><Item Id=\"amount\" OverwriteField=\"true\" /><Item Id=\"time\" /></Items></Record>");

            XmlUpdateScript.SetOverwriteFieldOptionForTimeField(new List<XMLContainer> { record });

            Assert.Equal("true", (string)Root(record).Element("Items").Elements().Single(i => (string)i.Attribute("Id") == "time").Attribute("OverwriteField"));
        }

        [Fact]
        public void SearchPanelKeepsAnActionOtherThanSaveUserSettings()
        {
            // Refresh is not the action the step renames, so it must come through unchanged.
            var view = Container("View", "<ViewComponent xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Children><BaseComponent xsi:type=\"SearchPanel\"><SetExecuteAction>Refresh</SetExecuteAction></BaseComponent></Children></ViewComponent>");

            new XmlUpdateScript().UpdateEExecuteAction_SaveUserSettingsToSaveParameters(new List<XMLContainer> { view });

            Assert.Equal("Refresh", Root(view).Element("Children").Element("BaseComponent").Element("SetExecuteAction").Value);
        }

        [Fact]
        public void SearchPanelSavingUserSettingsNowSavesParameters()
        {
            // The view as the serializer writes it: the component's class in its xsi:type.
            var view = Container("View", "<ViewComponent xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Children><BaseComponent xsi:type=\"SearchPanel\"><SetExecuteAction>SaveUserSettings</SetExecuteAction></BaseComponent></Children></ViewComponent>");

            new XmlUpdateScript().UpdateEExecuteAction_SaveUserSettingsToSaveParameters(new List<XMLContainer> { view });

            Assert.Equal("SaveParameters", Root(view).Element("Children").Element("BaseComponent").Element("SetExecuteAction").Value);
        }

        [Fact]
        public void ConvertedAuthenticationDeclaresThePrefixOfItsType()
        {
            // An authentication of type Insight before the step; afterwards the root must carry an
            // xsi:type whose prefix is declared as LoginServiceNS.
            var authentication = Container("AuthenticationType", "<AuthenticationType><Name>Login</Name><Type>Insight</Type></AuthenticationType>");

            new InsightXmlUpdateScript().AddMultiAuthentications(new List<XMLContainer> { authentication });

            var root = Root(authentication);
            var type = (string)root.Attribute(InsightXmlUpdateScript.Xsi + "type");
            // Split(':')[0] takes the prefix from a value such as "p:Name"; with ?. an undeclared
            // prefix fails the equality instead of throwing.
            Assert.Equal("LoginServiceNS", root.GetNamespaceOfPrefix(type.Split(':')[0])?.NamespaceName);
        }

        [Fact]
        public void TheUsTwentyFourHourDateTimeFrequencyShowsTwentyFourHourTimes()
        {
            ConnectionManager.CreateInsightDBFromScript(_database.Connection, _database.Name, false);
            DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection);

            // DEFAULT_DATE_TIME_ID selects the default format set, and INTERVAL is quoted with
            // backticks because it is a reserved word in MySQL.
            Assert.Equal("HH:mm", _database.Scalar("SELECT LONGFORMAT FROM DATETIMECUSTOMFORMATS WHERE ID = '" + DateTimeFormat.DEFAULT_DATE_TIME_ID + "' AND `INTERVAL` = 'Minute5' AND FREQUENCY = 'DateTime24'"));
        }
    }
}
