namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs")]
    public class Scheduling : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool cancelExecutionIfAnyStepFailsField;
        
        private bool cancelExecutionIfAnyStepFailsFieldSpecified;
        
        private DateTimeDuration historyDurationField;
        
        private DateTimeInterval historyIntervalField;
        
        private ETimeInterval intervalTypeField;
        
        private bool intervalTypeFieldSpecified;
        
        private int intervalValueField;
        
        private bool intervalValueFieldSpecified;
        
        private bool isHistoryDataLoadField;
        
        private bool isHistoryDataLoadFieldSpecified;
        
        private bool keepDateField;
        
        private bool keepDateFieldSpecified;
        
        private bool reverseField;
        
        private bool reverseFieldSpecified;
        
        private ETimeInterval roundToDateField;
        
        private bool roundToDateFieldSpecified;
        
        private LastEventTime saveLastEventTimeAsFromField;
        
        private bool saveLastEventTimeAsFromFieldSpecified;
        
        private bool scheduledField;
        
        private bool scheduledFieldSpecified;
        
        private DateTimeInterval schedulingIntervalField;
        
        private SchedulingType sheduleTypeField;
        
        private bool sheduleTypeFieldSpecified;
        
        private ETimeInterval shiftToDateTypeField;
        
        private bool shiftToDateTypeFieldSpecified;
        
        private int shiftToDateValueField;
        
        private bool shiftToDateValueFieldSpecified;
        
        private long[] timesField;
        
        private EToDateOption toDateOptionField;
        
        private bool toDateOptionFieldSpecified;
        
        private bool useFromDateAsUsualField;
        
        private bool useFromDateAsUsualFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool CancelExecutionIfAnyStepFails {
            get {
                return this.cancelExecutionIfAnyStepFailsField;
            }
            set {
                this.cancelExecutionIfAnyStepFailsField = value;
                this.RaisePropertyChanged("CancelExecutionIfAnyStepFails");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CancelExecutionIfAnyStepFailsSpecified {
            get {
                return this.cancelExecutionIfAnyStepFailsFieldSpecified;
            }
            set {
                this.cancelExecutionIfAnyStepFailsFieldSpecified = value;
                this.RaisePropertyChanged("CancelExecutionIfAnyStepFailsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public DateTimeDuration HistoryDuration {
            get {
                return this.historyDurationField;
            }
            set {
                this.historyDurationField = value;
                this.RaisePropertyChanged("HistoryDuration");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public DateTimeInterval HistoryInterval {
            get {
                return this.historyIntervalField;
            }
            set {
                this.historyIntervalField = value;
                this.RaisePropertyChanged("HistoryInterval");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public ETimeInterval IntervalType {
            get {
                return this.intervalTypeField;
            }
            set {
                this.intervalTypeField = value;
                this.RaisePropertyChanged("IntervalType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalTypeSpecified {
            get {
                return this.intervalTypeFieldSpecified;
            }
            set {
                this.intervalTypeFieldSpecified = value;
                this.RaisePropertyChanged("IntervalTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int IntervalValue {
            get {
                return this.intervalValueField;
            }
            set {
                this.intervalValueField = value;
                this.RaisePropertyChanged("IntervalValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalValueSpecified {
            get {
                return this.intervalValueFieldSpecified;
            }
            set {
                this.intervalValueFieldSpecified = value;
                this.RaisePropertyChanged("IntervalValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool IsHistoryDataLoad {
            get {
                return this.isHistoryDataLoadField;
            }
            set {
                this.isHistoryDataLoadField = value;
                this.RaisePropertyChanged("IsHistoryDataLoad");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsHistoryDataLoadSpecified {
            get {
                return this.isHistoryDataLoadFieldSpecified;
            }
            set {
                this.isHistoryDataLoadFieldSpecified = value;
                this.RaisePropertyChanged("IsHistoryDataLoadSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool KeepDate {
            get {
                return this.keepDateField;
            }
            set {
                this.keepDateField = value;
                this.RaisePropertyChanged("KeepDate");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeepDateSpecified {
            get {
                return this.keepDateFieldSpecified;
            }
            set {
                this.keepDateFieldSpecified = value;
                this.RaisePropertyChanged("KeepDateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool Reverse {
            get {
                return this.reverseField;
            }
            set {
                this.reverseField = value;
                this.RaisePropertyChanged("Reverse");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReverseSpecified {
            get {
                return this.reverseFieldSpecified;
            }
            set {
                this.reverseFieldSpecified = value;
                this.RaisePropertyChanged("ReverseSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public ETimeInterval RoundToDate {
            get {
                return this.roundToDateField;
            }
            set {
                this.roundToDateField = value;
                this.RaisePropertyChanged("RoundToDate");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundToDateSpecified {
            get {
                return this.roundToDateFieldSpecified;
            }
            set {
                this.roundToDateFieldSpecified = value;
                this.RaisePropertyChanged("RoundToDateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public LastEventTime SaveLastEventTimeAsFrom {
            get {
                return this.saveLastEventTimeAsFromField;
            }
            set {
                this.saveLastEventTimeAsFromField = value;
                this.RaisePropertyChanged("SaveLastEventTimeAsFrom");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SaveLastEventTimeAsFromSpecified {
            get {
                return this.saveLastEventTimeAsFromFieldSpecified;
            }
            set {
                this.saveLastEventTimeAsFromFieldSpecified = value;
                this.RaisePropertyChanged("SaveLastEventTimeAsFromSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool Scheduled {
            get {
                return this.scheduledField;
            }
            set {
                this.scheduledField = value;
                this.RaisePropertyChanged("Scheduled");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScheduledSpecified {
            get {
                return this.scheduledFieldSpecified;
            }
            set {
                this.scheduledFieldSpecified = value;
                this.RaisePropertyChanged("ScheduledSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public DateTimeInterval SchedulingInterval {
            get {
                return this.schedulingIntervalField;
            }
            set {
                this.schedulingIntervalField = value;
                this.RaisePropertyChanged("SchedulingInterval");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public SchedulingType SheduleType {
            get {
                return this.sheduleTypeField;
            }
            set {
                this.sheduleTypeField = value;
                this.RaisePropertyChanged("SheduleType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SheduleTypeSpecified {
            get {
                return this.sheduleTypeFieldSpecified;
            }
            set {
                this.sheduleTypeFieldSpecified = value;
                this.RaisePropertyChanged("SheduleTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public ETimeInterval ShiftToDateType {
            get {
                return this.shiftToDateTypeField;
            }
            set {
                this.shiftToDateTypeField = value;
                this.RaisePropertyChanged("ShiftToDateType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShiftToDateTypeSpecified {
            get {
                return this.shiftToDateTypeFieldSpecified;
            }
            set {
                this.shiftToDateTypeFieldSpecified = value;
                this.RaisePropertyChanged("ShiftToDateTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public int ShiftToDateValue {
            get {
                return this.shiftToDateValueField;
            }
            set {
                this.shiftToDateValueField = value;
                this.RaisePropertyChanged("ShiftToDateValue");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShiftToDateValueSpecified {
            get {
                return this.shiftToDateValueFieldSpecified;
            }
            set {
                this.shiftToDateValueFieldSpecified = value;
                this.RaisePropertyChanged("ShiftToDateValueSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=15)]
        [System.Xml.Serialization.XmlArrayItemAttribute("long", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public long[] Times {
            get {
                return this.timesField;
            }
            set {
                this.timesField = value;
                this.RaisePropertyChanged("Times");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public EToDateOption ToDateOption {
            get {
                return this.toDateOptionField;
            }
            set {
                this.toDateOptionField = value;
                this.RaisePropertyChanged("ToDateOption");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToDateOptionSpecified {
            get {
                return this.toDateOptionFieldSpecified;
            }
            set {
                this.toDateOptionFieldSpecified = value;
                this.RaisePropertyChanged("ToDateOptionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool UseFromDateAsUsual {
            get {
                return this.useFromDateAsUsualField;
            }
            set {
                this.useFromDateAsUsualField = value;
                this.RaisePropertyChanged("UseFromDateAsUsual");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseFromDateAsUsualSpecified {
            get {
                return this.useFromDateAsUsualFieldSpecified;
            }
            set {
                this.useFromDateAsUsualFieldSpecified = value;
                this.RaisePropertyChanged("UseFromDateAsUsualSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RunPowerShellScriptStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DataDeleteStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RemoveInvalidRowStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ExecutionPlanStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TranslationTableExecutionStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RunFtpDownloaderTaskStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RunFileParserJobStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RunExternalProgramStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(QueryExecutionStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessExecutionStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricExecutionStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PostAggregateStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EventExecutionStep))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CodeExecutionStep))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Adapter")]
    public class ExecutionStep : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool _activeField;
        
        private string _idField;
        
        private string _nameField;
        
        private bool _selectAllField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool _active {
            get {
                return this._activeField;
            }
            set {
                this._activeField = value;
                this.RaisePropertyChanged("_active");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string _id {
            get {
                return this._idField;
            }
            set {
                this._idField = value;
                this.RaisePropertyChanged("_id");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string _name {
            get {
                return this._nameField;
            }
            set {
                this._nameField = value;
                this.RaisePropertyChanged("_name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool _selectAll {
            get {
                return this._selectAllField;
            }
            set {
                this._selectAllField = value;
                this.RaisePropertyChanged("_selectAll");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common.RepositoryInterfaces")]
    public class DocumentReferenceCategory : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string categoryField;
        
        private object documentField;
        
        private string idField;
        
        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
                this.RaisePropertyChanged("Category");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public object Document {
            get {
                return this.documentField;
            }
            set {
                this.documentField = value;
                this.RaisePropertyChanged("Document");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
