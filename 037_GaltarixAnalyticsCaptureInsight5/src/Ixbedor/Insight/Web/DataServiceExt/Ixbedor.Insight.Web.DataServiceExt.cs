namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Process")]
    public class ProcessFilterOptions : object, System.ComponentModel.INotifyPropertyChanged {
        private bool anyViolationsField;
        
        private bool anyViolationsFieldSpecified;
        
        private FieldCondition[] conditionsField;
        
        private bool finishedProcessedField;
        
        private bool finishedProcessedFieldSpecified;
        
        private System.Nullable<int> hasntReachStepField;
        
        private bool hasntReachStepFieldSpecified;
        
        private DateTimeDuration hasntReachStepMoreThanField;
        
        private int[] missingStepsField;
        
        private DateTimeDuration noActionsMoreThanField;
        
        private bool ongoingProcessesField;
        
        private bool ongoingProcessesFieldSpecified;
        
        private DateTimeDuration openMoreThanField;
        
        private bool perfectProcessesField;
        
        private bool perfectProcessesFieldSpecified;
        
        private bool reOpenedField;
        
        private bool reOpenedFieldSpecified;
        
        private PairOfintint[] stepExistsField;
        
        private System.Nullable<int> transitionBetweenStepFromField;
        
        private bool transitionBetweenStepFromFieldSpecified;
        
        private System.Nullable<int> transitionBetweenStepToField;
        
        private bool transitionBetweenStepToFieldSpecified;
        
        private DateTimeDuration transitionBetweenStepsTookMoreThanField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool AnyViolations {
            get {
                return this.anyViolationsField;
            }
            set {
                this.anyViolationsField = value;
                this.RaisePropertyChanged("AnyViolations");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnyViolationsSpecified {
            get {
                return this.anyViolationsFieldSpecified;
            }
            set {
                this.anyViolationsFieldSpecified = value;
                this.RaisePropertyChanged("AnyViolationsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Alerts")]
        public FieldCondition[] Conditions {
            get {
                return this.conditionsField;
            }
            set {
                this.conditionsField = value;
                this.RaisePropertyChanged("Conditions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool FinishedProcessed {
            get {
                return this.finishedProcessedField;
            }
            set {
                this.finishedProcessedField = value;
                this.RaisePropertyChanged("FinishedProcessed");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FinishedProcessedSpecified {
            get {
                return this.finishedProcessedFieldSpecified;
            }
            set {
                this.finishedProcessedFieldSpecified = value;
                this.RaisePropertyChanged("FinishedProcessedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<int> HasntReachStep {
            get {
                return this.hasntReachStepField;
            }
            set {
                this.hasntReachStepField = value;
                this.RaisePropertyChanged("HasntReachStep");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasntReachStepSpecified {
            get {
                return this.hasntReachStepFieldSpecified;
            }
            set {
                this.hasntReachStepFieldSpecified = value;
                this.RaisePropertyChanged("HasntReachStepSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public DateTimeDuration HasntReachStepMoreThan {
            get {
                return this.hasntReachStepMoreThanField;
            }
            set {
                this.hasntReachStepMoreThanField = value;
                this.RaisePropertyChanged("HasntReachStepMoreThan");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        [System.Xml.Serialization.XmlArrayItemAttribute("int", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public int[] MissingSteps {
            get {
                return this.missingStepsField;
            }
            set {
                this.missingStepsField = value;
                this.RaisePropertyChanged("MissingSteps");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public DateTimeDuration NoActionsMoreThan {
            get {
                return this.noActionsMoreThanField;
            }
            set {
                this.noActionsMoreThanField = value;
                this.RaisePropertyChanged("NoActionsMoreThan");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool OngoingProcesses {
            get {
                return this.ongoingProcessesField;
            }
            set {
                this.ongoingProcessesField = value;
                this.RaisePropertyChanged("OngoingProcesses");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OngoingProcessesSpecified {
            get {
                return this.ongoingProcessesFieldSpecified;
            }
            set {
                this.ongoingProcessesFieldSpecified = value;
                this.RaisePropertyChanged("OngoingProcessesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public DateTimeDuration OpenMoreThan {
            get {
                return this.openMoreThanField;
            }
            set {
                this.openMoreThanField = value;
                this.RaisePropertyChanged("OpenMoreThan");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool PerfectProcesses {
            get {
                return this.perfectProcessesField;
            }
            set {
                this.perfectProcessesField = value;
                this.RaisePropertyChanged("PerfectProcesses");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PerfectProcessesSpecified {
            get {
                return this.perfectProcessesFieldSpecified;
            }
            set {
                this.perfectProcessesFieldSpecified = value;
                this.RaisePropertyChanged("PerfectProcessesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool ReOpened {
            get {
                return this.reOpenedField;
            }
            set {
                this.reOpenedField = value;
                this.RaisePropertyChanged("ReOpened");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReOpenedSpecified {
            get {
                return this.reOpenedFieldSpecified;
            }
            set {
                this.reOpenedFieldSpecified = value;
                this.RaisePropertyChanged("ReOpenedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=11)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common")]
        public PairOfintint[] StepExists {
            get {
                return this.stepExistsField;
            }
            set {
                this.stepExistsField = value;
                this.RaisePropertyChanged("StepExists");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public System.Nullable<int> TransitionBetweenStepFrom {
            get {
                return this.transitionBetweenStepFromField;
            }
            set {
                this.transitionBetweenStepFromField = value;
                this.RaisePropertyChanged("TransitionBetweenStepFrom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransitionBetweenStepFromSpecified {
            get {
                return this.transitionBetweenStepFromFieldSpecified;
            }
            set {
                this.transitionBetweenStepFromFieldSpecified = value;
                this.RaisePropertyChanged("TransitionBetweenStepFromSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public System.Nullable<int> TransitionBetweenStepTo {
            get {
                return this.transitionBetweenStepToField;
            }
            set {
                this.transitionBetweenStepToField = value;
                this.RaisePropertyChanged("TransitionBetweenStepTo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransitionBetweenStepToSpecified {
            get {
                return this.transitionBetweenStepToFieldSpecified;
            }
            set {
                this.transitionBetweenStepToFieldSpecified = value;
                this.RaisePropertyChanged("TransitionBetweenStepToSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public DateTimeDuration TransitionBetweenStepsTookMoreThan {
            get {
                return this.transitionBetweenStepsTookMoreThanField;
            }
            set {
                this.transitionBetweenStepsTookMoreThanField = value;
                this.RaisePropertyChanged("TransitionBetweenStepsTookMoreThan");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common")]
    public class PairOfintint : object, System.ComponentModel.INotifyPropertyChanged {
        private int firstField;
        
        private bool firstFieldSpecified;
        
        private int secondField;
        
        private bool secondFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int First {
            get {
                return this.firstField;
            }
            set {
                this.firstField = value;
                this.RaisePropertyChanged("First");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstSpecified {
            get {
                return this.firstFieldSpecified;
            }
            set {
                this.firstFieldSpecified = value;
                this.RaisePropertyChanged("FirstSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Second {
            get {
                return this.secondField;
            }
            set {
                this.secondField = value;
                this.RaisePropertyChanged("Second");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SecondSpecified {
            get {
                return this.secondFieldSpecified;
            }
            set {
                this.secondFieldSpecified = value;
                this.RaisePropertyChanged("SecondSpecified");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public class ProcessSelectionOptions : object, System.ComponentModel.INotifyPropertyChanged {
        private string instanceIdField;
        
        private int[][] pathsField;
        
        private System.Nullable<int> stepField;
        
        private bool stepFieldSpecified;
        
        private int[] subPathField;
        
        private SelectiedTransition transitionField;
        
        private System.Nullable<int> transitionStartIndexField;
        
        private bool transitionStartIndexFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string InstanceId {
            get {
                return this.instanceIdField;
            }
            set {
                this.instanceIdField = value;
                this.RaisePropertyChanged("InstanceId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfint", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        [System.Xml.Serialization.XmlArrayItemAttribute("int", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false, NestingLevel=1)]
        public int[][] Paths {
            get {
                return this.pathsField;
            }
            set {
                this.pathsField = value;
                this.RaisePropertyChanged("Paths");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<int> Step {
            get {
                return this.stepField;
            }
            set {
                this.stepField = value;
                this.RaisePropertyChanged("Step");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StepSpecified {
            get {
                return this.stepFieldSpecified;
            }
            set {
                this.stepFieldSpecified = value;
                this.RaisePropertyChanged("StepSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("int", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public int[] SubPath {
            get {
                return this.subPathField;
            }
            set {
                this.subPathField = value;
                this.RaisePropertyChanged("SubPath");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public SelectiedTransition Transition {
            get {
                return this.transitionField;
            }
            set {
                this.transitionField = value;
                this.RaisePropertyChanged("Transition");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<int> TransitionStartIndex {
            get {
                return this.transitionStartIndexField;
            }
            set {
                this.transitionStartIndexField = value;
                this.RaisePropertyChanged("TransitionStartIndex");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransitionStartIndexSpecified {
            get {
                return this.transitionStartIndexFieldSpecified;
            }
            set {
                this.transitionStartIndexFieldSpecified = value;
                this.RaisePropertyChanged("TransitionStartIndexSpecified");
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public class SelectiedTransition : object, System.ComponentModel.INotifyPropertyChanged {
        private System.Nullable<int> fromField;
        
        private bool fromFieldSpecified;
        
        private bool onlyFirstStepField;
        
        private bool onlyFirstStepFieldSpecified;
        
        private System.Nullable<int> toField;
        
        private bool toFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<int> From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
                this.RaisePropertyChanged("From");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FromSpecified {
            get {
                return this.fromFieldSpecified;
            }
            set {
                this.fromFieldSpecified = value;
                this.RaisePropertyChanged("FromSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool OnlyFirstStep {
            get {
                return this.onlyFirstStepField;
            }
            set {
                this.onlyFirstStepField = value;
                this.RaisePropertyChanged("OnlyFirstStep");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OnlyFirstStepSpecified {
            get {
                return this.onlyFirstStepFieldSpecified;
            }
            set {
                this.onlyFirstStepFieldSpecified = value;
                this.RaisePropertyChanged("OnlyFirstStepSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<int> To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
                this.RaisePropertyChanged("To");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToSpecified {
            get {
                return this.toFieldSpecified;
            }
            set {
                this.toFieldSpecified = value;
                this.RaisePropertyChanged("ToSpecified");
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
