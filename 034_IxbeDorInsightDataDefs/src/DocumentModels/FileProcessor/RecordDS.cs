/*
 * Describes how one kind of record is cut out of an input file: which lines form a record, how
 * they are identified, which delimiters and qualifiers split them, and how numbers are written. It
 * can be serialized by data contract or XML, and its field definitions sit in Fields, which the
 * AddField overloads fill and GetField searches. GetDelimiters turns the delimiter flags into a
 * character array and caches it in a private field that is not serialized. It checks the cache
 * against the flags on every call, so flag changes after the first call are honoured. The
 * MappingTable setter normalises the name it stores, and IsMapped reads that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// Both attributes let the data contract and XML serializers recognise FieldDS instances that
    /// appear in Fields and PrimaryKey.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(FieldDS))]
    [XmlInclude(typeof(FieldDS))]
    public class RecordDS
    {
        #region properties

        /// <summary>
        /// Leaves Fields as the empty list created by its initializer.
        /// </summary>
        public RecordDS(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Fields is readonly but may be assigned here, so the record uses the caller's list itself
        /// rather than a copy. Later AddField calls therefore also add to that list.
        /// </summary>
        public RecordDS(string name, List<FieldDS> fields)
        {
            this.Name = name;
            this.Fields = fields;
        }

        /// <summary>
        /// This constructor is added for serialization
        /// </summary>
        public RecordDS()
        {
        }



        #region Sanity Check

        // The following properties are designed to prevent silly errors on the UI
        // The code at the beginning of the record behavior will try to fix those things and ask the user

        /// <summary>
        /// USed to repair a bad record specs
        /// </summary>
        private char[] _delimiters = null;


        #endregion

        #region parsing options
        /// <summary>
        /// When true, double text qualifiers in coutes will be converted to a single text qualifier
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public bool MergeDuplicateTextQualifiers = false;

        /// <summary>
        /// Normally is allways null. If specified specifies which record to suck
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string HierarchyBelongsToRecord = null;


        /// <summary>
        /// Number of lines per record. should not be 1
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public Int32 LinesPerRecord = 1;

        [DataMember]
        [XmlAttribute]
        public RecordIdentifierBy HowToIdentifyRecord = RecordIdentifierBy.AnyNonEmptyLine;

        [XmlAttribute]
        [DataMember]
        public string BlockOfLinesStartingFrom = null;

        [DataMember]
        [XmlAttribute]
        public Int32 LengthFrom = -1;

        [XmlAttribute]
        [DataMember]
        public Int32 LengthTo = -1;

        [XmlAttribute]
        [DataMember]
        public Int32 NumberOfOccurences = -1;

        [DataMember]
        [XmlAttribute]
        public string OccurrenceString = null;

        [DataMember]
        [XmlAttribute]
        public bool RecordHasIndent = false;

        [DataMember]
        [XmlAttribute]
        public Int32 NumberOfIndents = -1;

        [DataMember]
        [XmlAttribute]
        public IndentType IndentType = IndentType.Spaces;

        [DataMember]
        [XmlAttribute]
        public RecordStructure RecordStructure = RecordStructure.DelimitedFields;

        [DataMember]
        [XmlAttribute]
        public bool DelimiterComma = false;

        [DataMember]
        [XmlAttribute]
        public bool DelimiterOpenClose = false;

        [XmlAttribute]
        [DataMember]
        public bool DelimiterOthers = false;

        [DataMember]
        [XmlAttribute]
        public bool DelimiterSemicolon = false;

        [DataMember]
        [XmlAttribute]
        public bool DelimiterSpace = false;

        [XmlAttribute]
        [DataMember]
        public bool DelimiterTab = false;

        [DataMember]
        [XmlAttribute]
        public string OtherDelimiters = null;

        [DataMember]
        [XmlAttribute]
        public string OpenDelimiter = null;

        [DataMember]
        [XmlAttribute]
        public string CloseDelimiter = null;


        [DataMember]
        [XmlAttribute]
        public bool MergeConsecutiveDelimiters = false;

        [DataMember]
        [XmlAttribute]
        public bool IgnoreLinePrefix = false;

        [XmlAttribute]
        [DataMember]
        public string LinePrefix = null;

        [XmlAttribute]
        [DataMember]
        public bool AcceptIncompleteLines = false;

        /// <summary>
        /// When becomes true - pulls header name out of a row and assigns to the fields 
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool FirstRowIsRecordHeader = false;

        [XmlAttribute]
        [DataMember]
        public string TextQualifier = null;

        [DataMember]
        [XmlAttribute]
        public string FilterOutTheString = null;

        [DataMember]
        [XmlAttribute]
        public string DecimalSeparator = null;

        /// <summary>
        /// Usually characters like "." and " " are INVALID 
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string ThousandsSeparator = null;

        [DataMember]
        [XmlAttribute]
        public NegativeNumbersFormat NegativeNumbersFormat = NegativeNumbersFormat.LeadingMinus;

        #endregion

        #region XLS Specific

        /// <summary>
        /// Use First String In XLS sheet as a Record Start
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public bool UseFirstStringIsRecord = false;

        /// <summary>
        /// StartRecordText
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string StartRecordText = null;

        #endregion


        /// <summary>
        /// When true Parser stops reading file after first empty line.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public bool UseStopRecordOnEmptyLine = false;

        /// <summary>
        /// The name of a record (not really important)
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Name = null;

        /// <summary>
        /// Readonly stops the list from being replaced outside the constructors, but its contents
        /// can still change. XmlElement writes each field as its own repeated element with no
        /// wrapping element.
        /// </summary>
        [XmlElement]
        [DataMember]
        public readonly List<FieldDS> Fields = new List<FieldDS>();

        /// <summary>
        /// Without an XmlAttribute, the XML serializer writes this public field as a child element.
        /// </summary>
        [DataMember]
        public FieldDS PrimaryKey = null;



        #endregion

        #region Methods

        /// <summary>
        /// Appends the given instance as it is, so the same field or a second field with the same
        /// name can be added twice.
        /// </summary>
        public void AddField(FieldDS f)
        {
            Fields.Add(f);
        }

        /// <summary>
        /// Returns the new field so the caller can set its other properties, since it is already
        /// held in Fields.
        /// </summary>
        public FieldDS AddField(string name)
        {
            FieldDS f = new FieldDS(name);
            Fields.Add(f);
            return f;
        }

        public FieldDS AddField(string name, int position, int length)
        {
            FieldDS f = new FieldDS(name, position, length);
            Fields.Add(f);
            return f;
        }



        /// <summary>
        /// Scans Fields in order and returns the first field whose name matches, ignoring case
        /// under invariant culture. When names repeat, the earlier one wins. It returns null if
        /// nothing matches.
        /// </summary>
        public FieldDS GetField(string name)

        {
            foreach (FieldDS f in Fields)
                if (f.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return f;
            return null;
        }



        /// <summary>
        /// Returns the characters that split a line into fields, or null if none are set. A cached
        /// array is reused only while it still agrees with every flag. Each standard character must
        /// be present exactly when its flag is set. Each character of OtherDelimiters must be
        /// present when DelimiterOthers is active, and no other character may be present. Any
        /// mismatch clears the cache, and the array is rebuilt from the flags.
        /// </summary>
        public char[] GetDelimiters()
        {

            // easy way out

            if (_delimiters != null && DelimiterTab != _delimiters.Contains('\t'))
                _delimiters = null;
            // The same presence test is repeated for space, semicolon and comma. Once the cache is
            // cleared, the later checks are skipped.
            if (_delimiters != null && DelimiterSpace != _delimiters.Contains(' '))
                _delimiters = null;
            if (_delimiters != null && DelimiterSemicolon != _delimiters.Contains(';'))
                _delimiters = null;
            if (_delimiters != null && DelimiterComma != _delimiters.Contains(','))
                _delimiters = null;


            // if we have mulitple others

            if (_delimiters != null)
                if (DelimiterOthers && !string.IsNullOrEmpty(OtherDelimiters))
                {
                    // The inner loop sets present to false when it finds c in the cache. So
                    // present staying true means c is missing, which clears the cache.
                    foreach (char c in OtherDelimiters)
                    {
                        bool present = true;
                        foreach (char cc in _delimiters)
                        {
                            if (cc == c)
                            {
                                present = false;
                                break;
                            }
                        }
                        if (present)
                        {
                            _delimiters = null;
                            break;
                        }
                    }
                    // The reverse check drops the cache if it holds a character that is neither
                    // one of the four standard delimiters nor listed in OtherDelimiters.
                    if (_delimiters != null)
                        foreach (char cc in _delimiters)
                            if (cc != '\t' && cc != ' ' && cc != ';' && cc != ',' && OtherDelimiters.IndexOf(cc) < 0)
                            {
                                _delimiters = null;
                                break;
                            }
                }
                else
                {
                    // This branch also runs when DelimiterOthers is set but OtherDelimiters is
                    // empty, so any non-standard cached character clears the cache.
                    foreach (char c in _delimiters)
                        if (c != '\t' && c != ' ' && c != ';' && c != ',')
                        {
                            // we have no single other delims yet we have multiple others - bad situation
                            _delimiters = null;
                            break;
                        }
                }

            // we got the delimiters - done, otherwise 
            if (_delimiters != null)
                return _delimiters;


            // take them apart and change class members
            List<char> delimiters = new List<char>();
            // The rebuild order is tab, comma, semicolon, space, then the other delimiters. For
            // example, DelimiterComma and DelimiterTab set gives tab followed by comma.
            if (DelimiterTab)
                delimiters.Add('\t');
            if (DelimiterComma)
                delimiters.Add(',');
            if (DelimiterSemicolon)
                delimiters.Add(';');
            if (DelimiterSpace)
                delimiters.Add(' ');

            // Repeated characters are added once. For example, DelimiterSemicolon with
            // OtherDelimiters ";|;" yields ';' then '|'.
            if (DelimiterOthers && !string.IsNullOrEmpty(OtherDelimiters))
                foreach (char c in OtherDelimiters)
                    if (!delimiters.Contains(c))
                        delimiters.Add(c);

            // An empty result is not cached, so every call without delimiters rebuilds the list
            // from the flags again.
            if (delimiters.Count == 0)
                return null;

            // The cached array itself is returned, so every caller receives the same instance.
            return _delimiters = delimiters.ToArray();

        }

        #endregion

        #region Mapping

        /// <summary>
        /// This is true whenever the setter has kept a non-empty name.
        /// </summary>
        public bool IsMapped
        {
            get { return _mappingTable != null; }
        }

        private string _mappingTable = null;

        [XmlAttribute]
        [DataMember]
        public string MappingTable
        {
            get { return _mappingTable; }
            // The setter drops everything up to and including the first '.', trims the rest, and
            // turns an empty result into null. For example, " dbo.Orders " becomes "Orders",
            // "a.b.c" becomes "b.c", "x." becomes null, and null is stored unchanged.
            set
            {
                _mappingTable = value;
                if (_mappingTable == null)
                    return;
                int i = _mappingTable.IndexOf('.');
                if (i >= 0)
                    _mappingTable = _mappingTable.Substring(i + 1);
                _mappingTable = _mappingTable.Trim();
                if (_mappingTable.Length == 0)
                    _mappingTable = null;
            }
        }

        #endregion

    }
}
