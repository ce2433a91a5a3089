/*
 * Runs the file parser end to end against the test database. A template describes records and
 * fields, and a batch points file masks at templates. BatchManager.Parse turns the matching files
 * into jobs whose rows land in staging tables. Templates, batches and jobs are saved through Save
 * or the manager before parsing, since Parse is handed only an id together with the manager.
 * Results are read back with plain SQL on the staging tables and on the parser's job and log
 * tables. Other tests preview a sample file or read a text file's header directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.ParsingEngine;
using Xunit;

namespace Insight.Tests.DataFileProcessor
{
    public class ParsingTests : FileProcessorTest
    {
        /// <summary>
        /// Builds a comma-separated template with a header row and a double-quote text qualifier,
        /// and writes its sample file into the test folder. The second data row's name holds a
        /// comma inside quotes. The amounts 10.5, 20 and -3.25 add up to 27.25.
        /// </summary>
        private ParsingTemplateDS SalesTemplate()
        {
            var template = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "sales",
                SampleFileToParse = Write("sales.csv", "Id,Name,Amount,Date\n1,Alpha,10.5,2024-01-02\n2,\"Beta, Inc\",20,2024-01-03\n3,Gamma,-3.25,2024-01-04\n") };
            var record = template.AddRecord("Sales");
            record.DelimiterComma = true; record.TextQualifier = "\""; record.FirstRowIsRecordHeader = true; record.MappingTable = "stg_sales";
            record.AddField(new FieldDS("Id", DataType.Number) { MappingColumn = "Id" });
            record.AddField(new FieldDS("Name", DataType.String) { MappingColumn = "Name" });
            record.AddField(new FieldDS("Amount", DataType.Number) { MappingColumn = "Amount" });
            // The date field maps to a column whose name differs from the field's, and its text is
            // read with the given format.
            record.AddField(new FieldDS("Date", DataType.Date) { MappingColumn = "SaleDate", DateFormat = "yyyy-MM-dd" });
            return template;
        }

        [Fact]
        public void ACsvAndAnXmlFileOfABatchAreParsedIntoStagingTables()
        {
            var csv = SalesTemplate();
            var xml = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "orders" };
            var order = xml.AddRecord("/order");
            order.MappingTable = "stg_orders";
            // The id field takes each order's id attribute and the other two fields take its child
            // elements, as the sum below shows: 7 + 8 = 15 can only come from the attributes.
            order.AddField(new FieldDS(".id", DataType.Number) { MappingColumn = "OrderId" });
            order.AddField(new FieldDS("/customer", DataType.String) { MappingColumn = "Customer" });
            order.AddField(new FieldDS("/amount", DataType.Number) { MappingColumn = "Amount" });
            Write("orders.xml", "<orders><order id=\"7\"><customer>Alpha</customer><amount>10.5</amount></order><order id=\"8\"><customer>Beta</customer><amount>20</amount></order></orders>");
            // Each file mask selects one file in the test folder and ties it to its own template.
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "daily", BatchFileList = new List<BatchFileDS> {
                new BatchFileDS { FileMask = Path.Combine(Folder, "*.csv"), TemplateId = csv.Id },
                new BatchFileDS { FileMask = Path.Combine(Folder, "*.xml"), TemplateId = xml.Id } } };
            Save(csv, xml, batch);

            // Two jobs are expected for the two files the masks match.
            var jobs = BatchManager.Parse(batch.Id, Manager, new FileAccessManager(Manager.GetFilePathSettings())).ToList();

            Assert.Equal(2, jobs.Count);
            // Ordering by Id fixes the concatenation order. Beta, Inc arriving whole shows the
            // quoted comma was not taken as a delimiter.
            Assert.Equal("Alpha|Beta, Inc|Gamma", Database.Scalar("SELECT GROUP_CONCAT(Name ORDER BY Id SEPARATOR '|') FROM stg_sales"));
            Assert.Equal(27.25m, Convert.ToDecimal(Database.Scalar("SELECT SUM(Amount) FROM stg_sales")));
            // Row 2's date text must be stored as a real date value, read through the template's
            // format.
            Assert.Equal(new DateTime(2024, 1, 3), Database.Scalar("SELECT SaleDate FROM stg_sales WHERE Id = 2"));
            Assert.Equal("Alpha|Beta", Database.Scalar("SELECT GROUP_CONCAT(Customer ORDER BY OrderId SEPARATOR '|') FROM stg_orders"));
            Assert.Equal(15m, Database.Scalar("SELECT SUM(OrderId) FROM stg_orders"));
            // With no filters, every job listed must have reached the Parsed status.
            Assert.All(Manager.GetJobList(null, null, null), job => Assert.Equal(ExecutionStatus.Parsed, job.Status));
        }

        [Fact]
        public void SelfClosingXmlElementsWithAttributesAreParsedAsRecords()
        {
            // With this flag set, the self-closing order elements, which have no children, count
            // as records; both fields come from attributes.
            var xml = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "orders", ParseLastLevelXmlElementsAsRecords = true };
            var order = xml.AddRecord("/order");
            order.MappingTable = "stg_flat_orders";
            order.AddField(new FieldDS(".id", DataType.Number) { MappingColumn = "OrderId" });
            order.AddField(new FieldDS(".customer", DataType.String) { MappingColumn = "Customer" });
            var file = Write("flat.xml", "<orders><order id=\"7\" customer=\"Alpha\"/><order id=\"8\" customer=\"Beta\"/></orders>");
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "flat", BatchFileList = new List<BatchFileDS> { new BatchFileDS { FileMask = file, TemplateId = xml.Id } } };
            Save(xml, batch);

            BatchManager.Parse(batch.Id, Manager, new FileAccessManager(Manager.GetFilePathSettings()));

            Assert.Equal("Alpha|Beta", Database.Scalar("SELECT GROUP_CONCAT(Customer ORDER BY OrderId SEPARATOR '|') FROM stg_flat_orders"));
            Assert.Equal(15m, Database.Scalar("SELECT SUM(OrderId) FROM stg_flat_orders"));
        }

        [Fact]
        public void AFileWhoseArchiveCannotBeWrittenIsKept()
        {
            var template = SalesTemplate();
            // The postprocessing folder does not exist, so moving the file there after parsing
            // cannot succeed.
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "daily", HasPostprocessing = true, PostprocessingDirectory = Path.Combine(Folder, "no-such-archive"),
                BatchFileList = new List<BatchFileDS> { new BatchFileDS { FileMask = template.SampleFileToParse, TemplateId = template.Id } } };
            Save(template, batch);

            BatchManager.Parse(batch.Id, Manager, new FileAccessManager(Manager.GetFilePathSettings()));

            // The parsed file must still be where it was, and Parse must not have thrown for the
            // test to get this far.
            Assert.True(File.Exists(template.SampleFileToParse));
        }

        [Fact]
        public void ASampleFileIsPreviewedAgainstItsTemplate()
        {
            var template = SalesTemplate();

            // RowCount counts all four lines of the sample, header included, while
            // RecordSamples[1] holds the second data row, so the header is not one of the samples.
            var preview = PreviewConverter.ConvertToDS(PreviewManager.CreateForSampleFile(template, Manager, new FileAccessManager(Manager.GetFilePathSettings())));

            Assert.Equal(4, preview.RowCount);
            // Values are compared as strings, and the quoted name must appear without its quotes.
            Assert.Equal(new[] { "2", "Beta, Inc", "20", "2024-01-03" }, preview.RecordSamples[1].Values.Select(Convert.ToString));
        }

        [Fact]
        public void AJobCopiesAParsedFilesStagedRowsAndDeletingItTakesThemAway()
        {
            var template = SalesTemplate();
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "daily", BatchFileList = new List<BatchFileDS> { new BatchFileDS { FileMask = template.SampleFileToParse, TemplateId = template.Id } } };
            Save(template, batch);
            var files = new FileAccessManager(Manager.GetFilePathSettings());
            // Parse returns the new job's id, which the queries below also compare against the
            // __JobId staging column.
            var parsed = BatchManager.Parse(batch.Id, Manager, files).Single();
            var copy = new JobDS(batch);
            var file = copy.AddFile(new JobFileDS(batch.BatchFileList[0], template.SampleFileToParse));
            // The copy's file takes its rows from the already parsed file identified by
            // SourceFileId instead of reading the file again.
            file.FileSource = FileSource.ParsedFile;
            file.SourceFileId = (int)Manager.SelectJob(parsed).JobFileList.Single().JobFileId;
            Manager.SaveJob(copy);

            BatchManager.Parse(copy.JobId, Manager, files);
            // Three rows from the first job plus three copied by the second give six.
            Assert.Equal(6L, Database.Scalar("SELECT COUNT(*) FROM stg_sales"));
            Manager.DeleteJob(Database.Connection, copy.JobId, true, Database.Connection);

            // After the copy is deleted, the first job's three rows remain and no row is tagged
            // with any other job.
            Assert.Equal(3L, Database.Scalar($"SELECT COUNT(*) FROM stg_sales WHERE __JobId = {parsed}"));
            Assert.Equal(0L, Database.Scalar("SELECT COUNT(*) FROM stg_sales WHERE __JobId <> " + parsed));
        }

        [Fact]
        public void AJobsLogEndsWithItsFinishAndErrorsNameTheirFile()
        {
            // A job of two files, as the data service saves it before parsing it.
            var template = SalesTemplate();
            // The batch file has no mask; the job lists its files itself, one complete file and
            // one short file.
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "manual", BatchFileList = new List<BatchFileDS> { new BatchFileDS { TemplateId = template.Id } } };
            Save(template, batch);
            var job = new JobDS(batch);
            job.AddFile(new JobFileDS(batch.BatchFileList[0], template.SampleFileToParse));
            // The data line has only two of the four fields, which makes this file produce a parse
            // error.
            job.AddFile(new JobFileDS(batch.BatchFileList[0], Write("short.csv", "Id,Name,Amount,Date\n4,Delta\n")));
            Manager.SaveJob(job);

            BatchManager.Parse(job.JobId, Manager, new FileAccessManager(Manager.GetFilePathSettings()));

            Assert.Equal(ExecutionStatus.ParsedWithErrors, Manager.GetJobList(null, null, null).Single().Status);
            // The error row joins to the job file it came from, so the file name returned is the
            // short file's full path.
            Assert.Equal(Path.Combine(Folder, "short.csv"), Database.Scalar("SELECT f.FileName FROM FileParserErrorLog e JOIN FileParserJobFiles f USING (JobFileId)"));
            // The job's log is read in order, and its last entry must report that the job
            // finished.
            Assert.StartsWith("Job \"manual\" finished", Manager.GetJobLog(job.JobId, out _).Last().Message);
        }

        [Fact]
        public void ARowAfterABlockOfNotesIsParsedAsItsOwnRecord()
        {
            var template = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "notes" };
            var note = template.AddRecord("Note");
            // Notes are blocks of lines starting with #, and items are blocks starting with a dash
            // that is stripped before the comma split. Notes have no mapping table, so only items
            // are stored.
            note.HowToIdentifyRecord = RecordIdentifierBy.BlockOfLines; note.BlockOfLinesStartingFrom = "#";
            var item = template.AddRecord("Item");
            item.HowToIdentifyRecord = RecordIdentifierBy.BlockOfLines; item.BlockOfLinesStartingFrom = "-"; item.IgnoreLinePrefix = true; item.LinePrefix = "-";
            item.DelimiterComma = true; item.MappingTable = "stg_items";
            item.AddField(new FieldDS("Id", DataType.Number) { MappingColumn = "Id" });
            item.AddField(new FieldDS("Name", DataType.String) { MappingColumn = "Name" });
            var file = Write("items.txt", "# first note\n# more of it\n-1,Alpha\n# second note\n-2,Beta\n");
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "items", BatchFileList = new List<BatchFileDS> { new BatchFileDS { FileMask = file, TemplateId = template.Id } } };
            Save(template, batch);

            BatchManager.Parse(batch.Id, Manager, new FileAccessManager(Manager.GetFilePathSettings()));

            // Beta follows the second note block, so it is stored only if the parser starts a new
            // item record once that note block ends.
            Assert.Equal("Alpha|Beta", Database.Scalar("SELECT GROUP_CONCAT(Name ORDER BY Id SEPARATOR '|') FROM stg_items"));
        }

        [Fact]
        public void TheLastOpenEndedRecordOfAFileIsParsed()
        {
            var template = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "entries" };
            var entry = template.AddRecord("Entry");
            // Each record starts at a BEGIN line. A line count of zero leaves its length open, so
            // the record runs until the next BEGIN or the end of the file.
            entry.HowToIdentifyRecord = RecordIdentifierBy.RecordStartingFrom; entry.StartRecordText = "BEGIN"; entry.LinesPerRecord = 0;
            entry.DelimiterComma = true; entry.MappingTable = "stg_entries";
            entry.AddField(new FieldDS("Id", DataType.Number) { MappingColumn = "Id" });
            entry.AddField(new FieldDS("Name", DataType.String) { MappingColumn = "Name" });
            var file = Write("entries.txt", "BEGIN\n1,Alpha\nBEGIN\n2,Beta\n");
            var batch = new BatchDS { Id = Guid.NewGuid(), Name = "entries", BatchFileList = new List<BatchFileDS> { new BatchFileDS { FileMask = file, TemplateId = template.Id } } };
            Save(template, batch);

            BatchManager.Parse(batch.Id, Manager, new FileAccessManager(Manager.GetFilePathSettings()));

            // Beta's record is ended by the end of the file rather than by another BEGIN, and it
            // must still be stored.
            Assert.Equal("Alpha|Beta", Database.Scalar("SELECT GROUP_CONCAT(Name ORDER BY Id SEPARATOR '|') FROM stg_entries"));
        }

        [Fact]
        public void AHeaderFieldOnARowPastTheHeaderIsEmpty()
        {
            var template = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "headed", HeaderSizeInLines = 2 };
            template.HeaderFields.Add(new FieldDS("Title", 0, 0, 5));
            template.HeaderFields.Add(new FieldDS("Missing", 3, 0, 5));

            // Title reads Sales, and Missing yields an empty string instead of failing.
            using (var reader = TextRecordReader.Create(Write("headed.txt", "Sales\nMarch\n1,Alpha\n"), template, false, null))
                Assert.Equal(new[] { "Sales", "" }, reader.Header.Values);
        }
    }
}
