namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class DataSource : DocumentBase {
        
        private string assemblyDataField;
        
        private ConnectionInformation connectionField;
        
        private ConnectionContainer[] connectionsField;
        
        private bool convertOnlyEventTimeField;
        
        private bool convertOnlyEventTimeFieldSpecified;
        
        private EConnectionFailure failureConditionField;
        
        private bool failureConditionFieldSpecified;
        
        private bool isMultipleConnectionField;
        
        private bool isMultipleConnectionFieldSpecified;
        
        private ETypeKind keyQueryReturnTypeField;
        
        private bool keyQueryReturnTypeFieldSpecified;
        
        private EKeyQueryType keyQueryTypeField;
        
        private bool keyQueryTypeFieldSpecified;
        
        private DocumentReferenceOfDataSourceTablewqKHTvmF[] tablesField;
        
        private int timeBetweenTriesField;
        
        private bool timeBetweenTriesFieldSpecified;
        
        private int timeShiftField;
        
        private bool timeShiftFieldSpecified;
        
        private int triesCountField;
        
        private bool triesCountFieldSpecified;
        
        private string typeNameField;
        
        private bool useSchemaField;
        
        private bool useSchemaFieldSpecified;
        
        private WSAutorization wSAutorizationField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string AssemblyData {
            get {
                return this.assemblyDataField;
            }
            set {
                this.assemblyDataField = value;
                this.RaisePropertyChanged("AssemblyData");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public ConnectionInformation Connection {
            get {
                return this.connectionField;
            }
            set {
                this.connectionField = value;
                this.RaisePropertyChanged("Connection");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        public ConnectionContainer[] Connections {
            get {
                return this.connectionsField;
            }
            set {
                this.connectionsField = value;
                this.RaisePropertyChanged("Connections");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool ConvertOnlyEventTime {
            get {
                return this.convertOnlyEventTimeField;
            }
            set {
                this.convertOnlyEventTimeField = value;
                this.RaisePropertyChanged("ConvertOnlyEventTime");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConvertOnlyEventTimeSpecified {
            get {
                return this.convertOnlyEventTimeFieldSpecified;
            }
            set {
                this.convertOnlyEventTimeFieldSpecified = value;
                this.RaisePropertyChanged("ConvertOnlyEventTimeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public EConnectionFailure FailureCondition {
            get {
                return this.failureConditionField;
            }
            set {
                this.failureConditionField = value;
                this.RaisePropertyChanged("FailureCondition");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FailureConditionSpecified {
            get {
                return this.failureConditionFieldSpecified;
            }
            set {
                this.failureConditionFieldSpecified = value;
                this.RaisePropertyChanged("FailureConditionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool IsMultipleConnection {
            get {
                return this.isMultipleConnectionField;
            }
            set {
                this.isMultipleConnectionField = value;
                this.RaisePropertyChanged("IsMultipleConnection");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMultipleConnectionSpecified {
            get {
                return this.isMultipleConnectionFieldSpecified;
            }
            set {
                this.isMultipleConnectionFieldSpecified = value;
                this.RaisePropertyChanged("IsMultipleConnectionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public ETypeKind KeyQueryReturnType {
            get {
                return this.keyQueryReturnTypeField;
            }
            set {
                this.keyQueryReturnTypeField = value;
                this.RaisePropertyChanged("KeyQueryReturnType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyQueryReturnTypeSpecified {
            get {
                return this.keyQueryReturnTypeFieldSpecified;
            }
            set {
                this.keyQueryReturnTypeFieldSpecified = value;
                this.RaisePropertyChanged("KeyQueryReturnTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public EKeyQueryType KeyQueryType {
            get {
                return this.keyQueryTypeField;
            }
            set {
                this.keyQueryTypeField = value;
                this.RaisePropertyChanged("KeyQueryType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyQueryTypeSpecified {
            get {
                return this.keyQueryTypeFieldSpecified;
            }
            set {
                this.keyQueryTypeFieldSpecified = value;
                this.RaisePropertyChanged("KeyQueryTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common.RepositoryInterfaces")]
        public DocumentReferenceOfDataSourceTablewqKHTvmF[] Tables {
            get {
                return this.tablesField;
            }
            set {
                this.tablesField = value;
                this.RaisePropertyChanged("Tables");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public int TimeBetweenTries {
            get {
                return this.timeBetweenTriesField;
            }
            set {
                this.timeBetweenTriesField = value;
                this.RaisePropertyChanged("TimeBetweenTries");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeBetweenTriesSpecified {
            get {
                return this.timeBetweenTriesFieldSpecified;
            }
            set {
                this.timeBetweenTriesFieldSpecified = value;
                this.RaisePropertyChanged("TimeBetweenTriesSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public int TimeShift {
            get {
                return this.timeShiftField;
            }
            set {
                this.timeShiftField = value;
                this.RaisePropertyChanged("TimeShift");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeShiftSpecified {
            get {
                return this.timeShiftFieldSpecified;
            }
            set {
                this.timeShiftFieldSpecified = value;
                this.RaisePropertyChanged("TimeShiftSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public int TriesCount {
            get {
                return this.triesCountField;
            }
            set {
                this.triesCountField = value;
                this.RaisePropertyChanged("TriesCount");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TriesCountSpecified {
            get {
                return this.triesCountFieldSpecified;
            }
            set {
                this.triesCountFieldSpecified = value;
                this.RaisePropertyChanged("TriesCountSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string TypeName {
            get {
                return this.typeNameField;
            }
            set {
                this.typeNameField = value;
                this.RaisePropertyChanged("TypeName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool UseSchema {
            get {
                return this.useSchemaField;
            }
            set {
                this.useSchemaField = value;
                this.RaisePropertyChanged("UseSchema");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseSchemaSpecified {
            get {
                return this.useSchemaFieldSpecified;
            }
            set {
                this.useSchemaFieldSpecified = value;
                this.RaisePropertyChanged("UseSchemaSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public WSAutorization WSAutorization {
            get {
                return this.wSAutorizationField;
            }
            set {
                this.wSAutorizationField = value;
                this.RaisePropertyChanged("WSAutorization");
            }
        }
    }
}
