/*
 * Defines a parsing template document: how the lines of an input file split into header, body and
 * footer, which lines are skipped, the target tables, and the fields and named records to extract.
 * Fields sit in four lists: predefined file attributes, file name fields, header fields and footer
 * fields. GetRecord exposes the header, footer and whole-file sets as records under reserved
 * names, next to the user-defined Records. Each new template starts with five predefined fields,
 * built in the constructor from the parallel static arrays.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FileProviderTemplate")]
    [DataContract(IsReference = true)]
    [XmlInclude(typeof(RecordDS))]
    [XmlInclude(typeof(FieldDS))]
    [KnownType(typeof(RecordDS))]
    [KnownType(typeof(FieldDS))]
    public class ParsingTemplateDS : DocumentBase
    {
        /// <summary>
        /// Reserved names that GetRecord matches exactly, before it searches Records without regard
        /// to case.
        /// </summary>
        public const string HeaderRecordName = "<HEADER>";
        public const string FooterRecordName = "<FOOTER>";
        public const string FileRecordName = "<FILE>";
        [DataMember]
        [XmlAttribute]
        public string Author;

        [DataMember]
        [XmlAttribute]
        public string SampleFileToParse;

        [DataMember]
        [System.ComponentModel.DefaultValue(DocumentStatus.UnderDevelopment)]
        [XmlAttribute]
        public DocumentStatus Status; 

        [XmlAttribute]
        [DataMember]
        public bool IgnoreEmptyLines = true;

        /// <summary>
        /// -1 by default, so HasFooter and HasHeader read false until a size is set.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public int FooterSizeInLines = -1;

        [DataMember]
        [XmlAttribute]
        public int HeaderSizeInLines = -1;

        [XmlAttribute]
        [DataMember]
        public bool IgnoreLinesStartingFrom;

        [XmlAttribute]
        [DataMember]
        public string ValueForIgnoringLinesStartingFrom;

        [DataMember]
        [XmlAttribute]
        public bool IgnoreLinesWhichInclude;

        [DataMember]
        [XmlAttribute]
        public string ValueForIgnoringLinesWhichInclude;

        [XmlAttribute]
        [DataMember]
        [System.ComponentModel.DefaultValue(FooterIndication.LastNonEmptyLines)]
        public FooterIndication FooterIndication = FooterIndication.LastNonEmptyLines;

        [XmlAttribute]
        [DataMember]
        public string StartingFromLastOccurrence = null;

        [DataMember]
        [XmlAttribute]
        public string Table = null;

        [XmlAttribute]
        [DataMember]
        public string MappingTable = null;

        [XmlElement]
        [DataMember]
        public FieldDS PrimaryKey;

        [XmlElement]
        [DataMember]
        public List<RecordDS> Records = new List<RecordDS>();

        [DataMember]
        [XmlElement]
        public FieldDS[] PredefinedFields;

        [DataMember]
        [XmlElement]
        public List<FieldDS> FileNameFields = new List<FieldDS>();

        [XmlElement]
        [DataMember]
        public List<FieldDS> HeaderFields = new List<FieldDS>();

        [XmlElement]
        [DataMember]
        public List<FieldDS> FooterFields = new List<FieldDS>();

        [DataMember]
        [XmlAttribute]
        public bool ParseLastLevelXmlElementsAsRecords;

        public ParsingTemplateDS()
        {
            // Pairs names and types by index, so FieldTypes must be at least as long as
            // FieldNames; for example, entry 1 becomes "Create date" typed as Date.
            PredefinedFields = new FieldDS[FieldNames.Length];
            for (int i = 0; i < FieldNames.Length; i++) PredefinedFields[i] = new FieldDS(FieldNames[i], FieldTypes[i]);
        }

        public static readonly string[] FieldNames = new string[] { "File name", "Create date", "Modify date", "File size", "Load time" };
        public static readonly DataType[] FieldTypes = new DataType[] { DataType.String, DataType.Date, DataType.Date, DataType.Number, DataType.Date };

        /// <summary>
        /// Returns a new list in the same order the whole-file record uses: predefined, file name,
        /// header, then footer fields.
        /// </summary>
        public List<FieldDS> GetAllFields()
        {
            List<FieldDS> res = new List<FieldDS>();

            res.AddRange(PredefinedFields);
            res.AddRange(FileNameFields);
            res.AddRange(HeaderFields);
            res.AddRange(FooterFields);

            return res;
        }

        #region GetRecord

        /// <summary>
        /// Created on first request for their reserved names and reused by later GetRecord calls.
        /// </summary>
        RecordDS _footer;
        RecordDS _header;
        RecordDS _file;

        public RecordDS GetRecord(string name)
        {
            if (name == HeaderRecordName)
                return _header != null ? _header : (_header = new RecordDS(HeaderRecordName, HeaderFields));

            if (name == FooterRecordName)
                return _footer != null ? _footer : (_footer = new RecordDS(FooterRecordName, FooterFields));

            if(name == FileRecordName)
            {
                // The combined list is a fresh copy of the four lists taken at the first call and
                // reused afterwards, together with MappingTable as it stood then.
                if(_file == null)
                {
                    List<FieldDS> fields = new List<FieldDS>();

                    fields.AddRange(PredefinedFields);
                    fields.AddRange(FileNameFields);
                    fields.AddRange(HeaderFields);
                    fields.AddRange(FooterFields);

                    _file = new RecordDS(FileRecordName, fields);
                    _file.MappingTable = MappingTable;
                }

                return _file;
            }

            // Any other name is matched without regard to case, so "Detail" finds a record named
            // "DETAIL"; the first match wins, and null means no record has that name.
            foreach (RecordDS record in Records)
                if (record.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) return record;
            
                return null;
        } // end GetRecord

        /// <summary>
        /// Appends without checking for an existing name, so when names clash GetRecord returns the
        /// record added first.
        /// </summary>
        public RecordDS AddRecord(string name)
        {
            RecordDS r = new RecordDS(name);
            Records.Add(r);
            return r;
        }

        #endregion GetRecord

        [XmlAttribute]
        [DataMember]
        public HorizontalPosition StartingFrom;

        [XmlAttribute]
        [DataMember]
        public int StartingPosition;

        /// <summary>
        /// A header needs a positive line count; zero or the default -1 means there is none.
        /// </summary>
        public bool HasHeader { get { return HeaderSizeInLines > 0; } }

        public bool HasFooter
        {
            get
            {
                // A footer exists with a positive line count, or with zero lines when it is marked
                // by the last occurrence of a non-null string; for example, size 0 with
                // OccurrenceOfString and "TOTAL" gives true, while size 0 with LastNonEmptyLines
                // gives false.
                return
                    FooterSizeInLines > 0 ||
                    FooterSizeInLines == 0 && (
                        FooterIndication == FooterIndication.OccurrenceOfString &&
                        StartingFromLastOccurrence != null);
            } // end get
        }
    }// end class ParsingTemplateDS

} // end FileProcessor
