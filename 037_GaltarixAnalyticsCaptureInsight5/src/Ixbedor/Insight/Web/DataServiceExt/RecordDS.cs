namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels.File" +
        "Processor")]
    public class RecordDS : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool acceptIncompleteLinesField;
        
        private bool acceptIncompleteLinesFieldSpecified;
        
        private string blockOfLinesStartingFromField;
        
        private string closeDelimiterField;
        
        private string decimalSeparatorField;
        
        private bool delimiterCommaField;
        
        private bool delimiterCommaFieldSpecified;
        
        private bool delimiterOpenCloseField;
        
        private bool delimiterOpenCloseFieldSpecified;
        
        private bool delimiterOthersField;
        
        private bool delimiterOthersFieldSpecified;
        
        private bool delimiterSemicolonField;
        
        private bool delimiterSemicolonFieldSpecified;
        
        private bool delimiterSpaceField;
        
        private bool delimiterSpaceFieldSpecified;
        
        private bool delimiterTabField;
        
        private bool delimiterTabFieldSpecified;
        
        private FieldDS[] fieldsField;
        
        private string filterOutTheStringField;
        
        private bool firstRowIsRecordHeaderField;
        
        private bool firstRowIsRecordHeaderFieldSpecified;
        
        private string hierarchyBelongsToRecordField;
        
        private RecordIdentifierBy howToIdentifyRecordField;
        
        private bool howToIdentifyRecordFieldSpecified;
        
        private bool ignoreLinePrefixField;
        
        private bool ignoreLinePrefixFieldSpecified;
        
        private IndentType indentTypeField;
        
        private bool indentTypeFieldSpecified;
        
        private int lengthFromField;
        
        private bool lengthFromFieldSpecified;
        
        private int lengthToField;
        
        private bool lengthToFieldSpecified;
        
        private string linePrefixField;
        
        private int linesPerRecordField;
        
        private bool linesPerRecordFieldSpecified;
        
        private string mappingTableField;
        
        private bool mergeConsecutiveDelimitersField;
        
        private bool mergeConsecutiveDelimitersFieldSpecified;
        
        private bool mergeDuplicateTextQualifiersField;
        
        private bool mergeDuplicateTextQualifiersFieldSpecified;
        
        private string nameField;
        
        private NegativeNumbersFormat negativeNumbersFormatField;
        
        private bool negativeNumbersFormatFieldSpecified;
        
        private int numberOfIndentsField;
        
        private bool numberOfIndentsFieldSpecified;
        
        private int numberOfOccurencesField;
        
        private bool numberOfOccurencesFieldSpecified;
        
        private string occurrenceStringField;
        
        private string openDelimiterField;
        
        private string otherDelimitersField;
        
        private FieldDS primaryKeyField;
        
        private bool recordHasIndentField;
        
        private bool recordHasIndentFieldSpecified;
        
        private RecordStructure recordStructureField;
        
        private bool recordStructureFieldSpecified;
        
        private string startRecordTextField;
        
        private string textQualifierField;
        
        private string thousandsSeparatorField;
        
        private bool useFirstStringIsRecordField;
        
        private bool useFirstStringIsRecordFieldSpecified;
        
        private bool useStopRecordOnEmptyLineField;
        
        private bool useStopRecordOnEmptyLineFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool AcceptIncompleteLines {
            get {
                return this.acceptIncompleteLinesField;
            }
            set {
                this.acceptIncompleteLinesField = value;
                this.RaisePropertyChanged("AcceptIncompleteLines");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AcceptIncompleteLinesSpecified {
            get {
                return this.acceptIncompleteLinesFieldSpecified;
            }
            set {
                this.acceptIncompleteLinesFieldSpecified = value;
                this.RaisePropertyChanged("AcceptIncompleteLinesSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string BlockOfLinesStartingFrom {
            get {
                return this.blockOfLinesStartingFromField;
            }
            set {
                this.blockOfLinesStartingFromField = value;
                this.RaisePropertyChanged("BlockOfLinesStartingFrom");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string CloseDelimiter {
            get {
                return this.closeDelimiterField;
            }
            set {
                this.closeDelimiterField = value;
                this.RaisePropertyChanged("CloseDelimiter");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DecimalSeparator {
            get {
                return this.decimalSeparatorField;
            }
            set {
                this.decimalSeparatorField = value;
                this.RaisePropertyChanged("DecimalSeparator");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool DelimiterComma {
            get {
                return this.delimiterCommaField;
            }
            set {
                this.delimiterCommaField = value;
                this.RaisePropertyChanged("DelimiterComma");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelimiterCommaSpecified {
            get {
                return this.delimiterCommaFieldSpecified;
            }
            set {
                this.delimiterCommaFieldSpecified = value;
                this.RaisePropertyChanged("DelimiterCommaSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool DelimiterOpenClose {
            get {
                return this.delimiterOpenCloseField;
            }
            set {
                this.delimiterOpenCloseField = value;
                this.RaisePropertyChanged("DelimiterOpenClose");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelimiterOpenCloseSpecified {
            get {
                return this.delimiterOpenCloseFieldSpecified;
            }
            set {
                this.delimiterOpenCloseFieldSpecified = value;
                this.RaisePropertyChanged("DelimiterOpenCloseSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool DelimiterOthers {
            get {
                return this.delimiterOthersField;
            }
            set {
                this.delimiterOthersField = value;
                this.RaisePropertyChanged("DelimiterOthers");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelimiterOthersSpecified {
            get {
                return this.delimiterOthersFieldSpecified;
            }
            set {
                this.delimiterOthersFieldSpecified = value;
                this.RaisePropertyChanged("DelimiterOthersSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool DelimiterSemicolon {
            get {
                return this.delimiterSemicolonField;
            }
            set {
                this.delimiterSemicolonField = value;
                this.RaisePropertyChanged("DelimiterSemicolon");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelimiterSemicolonSpecified {
            get {
                return this.delimiterSemicolonFieldSpecified;
            }
            set {
                this.delimiterSemicolonFieldSpecified = value;
                this.RaisePropertyChanged("DelimiterSemicolonSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool DelimiterSpace {
            get {
                return this.delimiterSpaceField;
            }
            set {
                this.delimiterSpaceField = value;
                this.RaisePropertyChanged("DelimiterSpace");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelimiterSpaceSpecified {
            get {
                return this.delimiterSpaceFieldSpecified;
            }
            set {
                this.delimiterSpaceFieldSpecified = value;
                this.RaisePropertyChanged("DelimiterSpaceSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool DelimiterTab {
            get {
                return this.delimiterTabField;
            }
            set {
                this.delimiterTabField = value;
                this.RaisePropertyChanged("DelimiterTab");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DelimiterTabSpecified {
            get {
                return this.delimiterTabFieldSpecified;
            }
            set {
                this.delimiterTabFieldSpecified = value;
                this.RaisePropertyChanged("DelimiterTabSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=10)]
        public FieldDS[] Fields {
            get {
                return this.fieldsField;
            }
            set {
                this.fieldsField = value;
                this.RaisePropertyChanged("Fields");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string FilterOutTheString {
            get {
                return this.filterOutTheStringField;
            }
            set {
                this.filterOutTheStringField = value;
                this.RaisePropertyChanged("FilterOutTheString");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool FirstRowIsRecordHeader {
            get {
                return this.firstRowIsRecordHeaderField;
            }
            set {
                this.firstRowIsRecordHeaderField = value;
                this.RaisePropertyChanged("FirstRowIsRecordHeader");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstRowIsRecordHeaderSpecified {
            get {
                return this.firstRowIsRecordHeaderFieldSpecified;
            }
            set {
                this.firstRowIsRecordHeaderFieldSpecified = value;
                this.RaisePropertyChanged("FirstRowIsRecordHeaderSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string HierarchyBelongsToRecord {
            get {
                return this.hierarchyBelongsToRecordField;
            }
            set {
                this.hierarchyBelongsToRecordField = value;
                this.RaisePropertyChanged("HierarchyBelongsToRecord");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public RecordIdentifierBy HowToIdentifyRecord {
            get {
                return this.howToIdentifyRecordField;
            }
            set {
                this.howToIdentifyRecordField = value;
                this.RaisePropertyChanged("HowToIdentifyRecord");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HowToIdentifyRecordSpecified {
            get {
                return this.howToIdentifyRecordFieldSpecified;
            }
            set {
                this.howToIdentifyRecordFieldSpecified = value;
                this.RaisePropertyChanged("HowToIdentifyRecordSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool IgnoreLinePrefix {
            get {
                return this.ignoreLinePrefixField;
            }
            set {
                this.ignoreLinePrefixField = value;
                this.RaisePropertyChanged("IgnoreLinePrefix");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IgnoreLinePrefixSpecified {
            get {
                return this.ignoreLinePrefixFieldSpecified;
            }
            set {
                this.ignoreLinePrefixFieldSpecified = value;
                this.RaisePropertyChanged("IgnoreLinePrefixSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public IndentType IndentType {
            get {
                return this.indentTypeField;
            }
            set {
                this.indentTypeField = value;
                this.RaisePropertyChanged("IndentType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IndentTypeSpecified {
            get {
                return this.indentTypeFieldSpecified;
            }
            set {
                this.indentTypeFieldSpecified = value;
                this.RaisePropertyChanged("IndentTypeSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public int LengthFrom {
            get {
                return this.lengthFromField;
            }
            set {
                this.lengthFromField = value;
                this.RaisePropertyChanged("LengthFrom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LengthFromSpecified {
            get {
                return this.lengthFromFieldSpecified;
            }
            set {
                this.lengthFromFieldSpecified = value;
                this.RaisePropertyChanged("LengthFromSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public int LengthTo {
            get {
                return this.lengthToField;
            }
            set {
                this.lengthToField = value;
                this.RaisePropertyChanged("LengthTo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LengthToSpecified {
            get {
                return this.lengthToFieldSpecified;
            }
            set {
                this.lengthToFieldSpecified = value;
                this.RaisePropertyChanged("LengthToSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string LinePrefix {
            get {
                return this.linePrefixField;
            }
            set {
                this.linePrefixField = value;
                this.RaisePropertyChanged("LinePrefix");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public int LinesPerRecord {
            get {
                return this.linesPerRecordField;
            }
            set {
                this.linesPerRecordField = value;
                this.RaisePropertyChanged("LinesPerRecord");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LinesPerRecordSpecified {
            get {
                return this.linesPerRecordFieldSpecified;
            }
            set {
                this.linesPerRecordFieldSpecified = value;
                this.RaisePropertyChanged("LinesPerRecordSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public string MappingTable {
            get {
                return this.mappingTableField;
            }
            set {
                this.mappingTableField = value;
                this.RaisePropertyChanged("MappingTable");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public bool MergeConsecutiveDelimiters {
            get {
                return this.mergeConsecutiveDelimitersField;
            }
            set {
                this.mergeConsecutiveDelimitersField = value;
                this.RaisePropertyChanged("MergeConsecutiveDelimiters");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergeConsecutiveDelimitersSpecified {
            get {
                return this.mergeConsecutiveDelimitersFieldSpecified;
            }
            set {
                this.mergeConsecutiveDelimitersFieldSpecified = value;
                this.RaisePropertyChanged("MergeConsecutiveDelimitersSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=23)]
        public bool MergeDuplicateTextQualifiers {
            get {
                return this.mergeDuplicateTextQualifiersField;
            }
            set {
                this.mergeDuplicateTextQualifiersField = value;
                this.RaisePropertyChanged("MergeDuplicateTextQualifiers");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergeDuplicateTextQualifiersSpecified {
            get {
                return this.mergeDuplicateTextQualifiersFieldSpecified;
            }
            set {
                this.mergeDuplicateTextQualifiersFieldSpecified = value;
                this.RaisePropertyChanged("MergeDuplicateTextQualifiersSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=24)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=25)]
        public NegativeNumbersFormat NegativeNumbersFormat {
            get {
                return this.negativeNumbersFormatField;
            }
            set {
                this.negativeNumbersFormatField = value;
                this.RaisePropertyChanged("NegativeNumbersFormat");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NegativeNumbersFormatSpecified {
            get {
                return this.negativeNumbersFormatFieldSpecified;
            }
            set {
                this.negativeNumbersFormatFieldSpecified = value;
                this.RaisePropertyChanged("NegativeNumbersFormatSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=26)]
        public int NumberOfIndents {
            get {
                return this.numberOfIndentsField;
            }
            set {
                this.numberOfIndentsField = value;
                this.RaisePropertyChanged("NumberOfIndents");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfIndentsSpecified {
            get {
                return this.numberOfIndentsFieldSpecified;
            }
            set {
                this.numberOfIndentsFieldSpecified = value;
                this.RaisePropertyChanged("NumberOfIndentsSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=27)]
        public int NumberOfOccurences {
            get {
                return this.numberOfOccurencesField;
            }
            set {
                this.numberOfOccurencesField = value;
                this.RaisePropertyChanged("NumberOfOccurences");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfOccurencesSpecified {
            get {
                return this.numberOfOccurencesFieldSpecified;
            }
            set {
                this.numberOfOccurencesFieldSpecified = value;
                this.RaisePropertyChanged("NumberOfOccurencesSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public string OccurrenceString {
            get {
                return this.occurrenceStringField;
            }
            set {
                this.occurrenceStringField = value;
                this.RaisePropertyChanged("OccurrenceString");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=29)]
        public string OpenDelimiter {
            get {
                return this.openDelimiterField;
            }
            set {
                this.openDelimiterField = value;
                this.RaisePropertyChanged("OpenDelimiter");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=30)]
        public string OtherDelimiters {
            get {
                return this.otherDelimitersField;
            }
            set {
                this.otherDelimitersField = value;
                this.RaisePropertyChanged("OtherDelimiters");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=31)]
        public FieldDS PrimaryKey {
            get {
                return this.primaryKeyField;
            }
            set {
                this.primaryKeyField = value;
                this.RaisePropertyChanged("PrimaryKey");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=32)]
        public bool RecordHasIndent {
            get {
                return this.recordHasIndentField;
            }
            set {
                this.recordHasIndentField = value;
                this.RaisePropertyChanged("RecordHasIndent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RecordHasIndentSpecified {
            get {
                return this.recordHasIndentFieldSpecified;
            }
            set {
                this.recordHasIndentFieldSpecified = value;
                this.RaisePropertyChanged("RecordHasIndentSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=33)]
        public RecordStructure RecordStructure {
            get {
                return this.recordStructureField;
            }
            set {
                this.recordStructureField = value;
                this.RaisePropertyChanged("RecordStructure");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RecordStructureSpecified {
            get {
                return this.recordStructureFieldSpecified;
            }
            set {
                this.recordStructureFieldSpecified = value;
                this.RaisePropertyChanged("RecordStructureSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=34)]
        public string StartRecordText {
            get {
                return this.startRecordTextField;
            }
            set {
                this.startRecordTextField = value;
                this.RaisePropertyChanged("StartRecordText");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=35)]
        public string TextQualifier {
            get {
                return this.textQualifierField;
            }
            set {
                this.textQualifierField = value;
                this.RaisePropertyChanged("TextQualifier");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=36)]
        public string ThousandsSeparator {
            get {
                return this.thousandsSeparatorField;
            }
            set {
                this.thousandsSeparatorField = value;
                this.RaisePropertyChanged("ThousandsSeparator");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=37)]
        public bool UseFirstStringIsRecord {
            get {
                return this.useFirstStringIsRecordField;
            }
            set {
                this.useFirstStringIsRecordField = value;
                this.RaisePropertyChanged("UseFirstStringIsRecord");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseFirstStringIsRecordSpecified {
            get {
                return this.useFirstStringIsRecordFieldSpecified;
            }
            set {
                this.useFirstStringIsRecordFieldSpecified = value;
                this.RaisePropertyChanged("UseFirstStringIsRecordSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=38)]
        public bool UseStopRecordOnEmptyLine {
            get {
                return this.useStopRecordOnEmptyLineField;
            }
            set {
                this.useStopRecordOnEmptyLineField = value;
                this.RaisePropertyChanged("UseStopRecordOnEmptyLine");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseStopRecordOnEmptyLineSpecified {
            get {
                return this.useStopRecordOnEmptyLineFieldSpecified;
            }
            set {
                this.useStopRecordOnEmptyLineFieldSpecified = value;
                this.RaisePropertyChanged("UseStopRecordOnEmptyLineSpecified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
