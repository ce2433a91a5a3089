/*
 * Round-trips documents and data objects through their stored forms and checks that the parts
 * callers rely on come back. Documents go through the document handler's serializer and back.
 * Other objects go through DeepClone or an XmlSerializer. RoundTrip is the shared helper and also
 * hands back the stored text, so a test can inspect its layout. One test instead checks that a
 * tested record's text is escaped when it is written into an HTML report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class DocumentSerializationTests
    {
        /// <summary>
        /// Saves the document into a container and reads it back as the document storage does.
        /// </summary>
        private static T RoundTrip<T>(T document, string category, out string xml) where T : DocumentBase
        {
            // The serializer is chosen by the static type T. The descriptor takes the document's
            // own Id and Name plus the category the caller passes.
            var handler = new DocumentHandler();
            var container = new DocumentContainer(new DocumentDescriptor(document.Id, category, document.Name, true));
            handler.GetSerializer(typeof(T)).Save(container, document);
            // The container's bytes are decoded as UTF-8 only to give the stored text to the
            // caller; deserialization reads from the container itself.
            xml = Encoding.UTF8.GetString(container.Data);
            return (T)handler.DeserializeDocument(container);
        }

        [Fact]
        public void AViewAndATranslationTableComeBackFromTheirStoredForm()
        {
            var series = new RecordSeries { Record = new DocumentReference<RecordDocument>(Guid.NewGuid(), "Orders"), FieldPath = "Amount" };
            series.Appearance.Caption = "Total";
            var grid = new Component { Id = Guid.NewGuid(), Name = "Grid", Appearances = new BaseComponentAppearance[] { new RecordGridAppearance() } };
            grid.DataDefinition.Series.Add(series);
            var view = new ViewComponent { Id = Guid.NewGuid(), Name = "Sales" };
            view.Children.Add(grid);

            // The view must hold exactly one child, the grid; Single throws if the round trip lost
            // or duplicated it.
            var back = (Component)RoundTrip(view, "View", out _).Children.Single();
            var backSeries = (RecordSeries)back.DataDefinition.Series.Single();
            Assert.Equal("Amount", backSeries.FieldPath);
            Assert.Equal("Orders", backSeries.Record.Name);
            Assert.Equal("Total", backSeries.Appearance.Caption);
            // The appearance array must keep the concrete RecordGridAppearance subtype, not just
            // the base type.
            Assert.IsType<RecordGridAppearance>(back.Appearances.Single());

            // Static rows are stored as item/key/value pairs (the form the database updater edits).
            var table = new TranslationTable { Id = Guid.NewGuid(), Name = "Regions" };
            var row = new TranslationTableElement();
            row["Item Id"] = "N";
            row["Name"] = "North";
            table.StaticElements.Add(row);
            var backTable = RoundTrip(table, "TranslationTable", out var xml);
            // Whitespace between tags is removed first, so the check does not depend on the
            // serializer's indentation.
            Assert.Contains("<TranslationTableElement><item><key><string>Item Id</string></key>", Regex.Replace(xml, @">\s+<", "><"));
            Assert.Equal("North", backTable.StaticElements.Single().Name);
            // The keys come back in insertion order, Item Id before Name.
            Assert.Equal(new[] { "Item Id", "Name" }, backTable.StaticElements.Single().Keys);
            // The data-contract form (services, and the copies made for localized tables).
            Assert.Equal("North", table.DeepClone().StaticElements.Single().Name);
        }

        [Fact]
        public void ARollUpOverProcessesComesBackFromItsDataContractForm()
        {
            // A series' roll-up taking the first value or the distinct count over processes (services, DeepClone).
            foreach (var type in new[] { EStatementType.FirstFunctionForProcesses, EStatementType.CountDistinctFunctionForProcesses })
            {
                // Each roll-up type must survive DeepClone unchanged; a type that is dropped or
                // mapped to another value fails its own iteration.
                Assert.Equal(type, new RecordRollUpMethod(type).DeepClone().RollUpType);
            }
        }

        [Fact]
        public void ATestedRecordIsWrittenIntoTheHtmlReportAsText()
        {
            // The event's single value mixes tags, an ampersand and a script element, all of which
            // HTML would read as markup.
            var tested = new TestNewEventExecutionArgs("ConstructRecord", null, new Event(Guid.NewGuid(), new object[] { "<b>North</b> & <script>x()</script>" }), 0);

            var html = tested.ToHTMLRepresentation();

            // Every angle bracket and ampersand appears as its entity, and no raw script tag is
            // left in the output.
            Assert.Contains("&lt;b&gt;North&lt;/b&gt; &amp; &lt;script&gt;x()&lt;/script&gt;", html);
            Assert.DoesNotContain("<script>", html);
        }

        [Fact]
        public void AnActionWithTheEmptySettingComesBackFromBothStoredForms()
        {
            var action = new ProcessAction { ActionName = "None", Setting = new EmptyActionSetting() };

            // The same action goes through DeepClone and through XmlSerializer, and both must keep
            // the EmptyActionSetting subtype rather than a base setting or null.
            Assert.IsType<EmptyActionSetting>(action.DeepClone().Setting);
            var serializer = new XmlSerializer(typeof(ProcessAction));
            var xml = new StringWriter();
            serializer.Serialize(xml, action);
            Assert.IsType<EmptyActionSetting>(((ProcessAction)serializer.Deserialize(new StringReader(xml.ToString()))).Setting);
        }

        [Fact]
        public void AStageOfASimpleTestComesBackFromItsDataContractForm()
        {
            var stage = new TestStage("ConnectingToDatabase", "Connecting to database") { State = TestStepState.passed };

            // The passed state must survive DeepClone instead of falling back to another state.
            Assert.Equal(TestStepState.passed, stage.DeepClone().State);
        }

        [Fact]
        public void AQueryForOneDatabaseTypeKeepsItsTypeInTheStoredForm()
        {
            // One query has no database type and one is typed MySql5. After the list is read back,
            // GetQuery must still find the typed one.
            var queries = new List<TypedQuery> { new TypedQuery(null, "any"), new TypedQuery(EDatabaseType.MySql5, "mysql") };

            // The roles' form (RoleRepository).
            var serializer = new XmlSerializer(typeof(List<TypedQuery>));
            var xml = new StringWriter();
            serializer.Serialize(xml, queries);
            var back = (List<TypedQuery>)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal("mysql", back.GetQuery(EDatabaseType.MySql5));
        }
    }
}
