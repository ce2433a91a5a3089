namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Se" +
        "rviceInterface")]
    public class ParameterDefinition : BaseDefinition {
        
        private object defaultValueField;
        
        private ETypeKind valueTypeField;

        private bool valueTypeFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public object DefaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
                this.RaisePropertyChanged("DefaultValue");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ETypeKind ValueType {
            get {
                return this.valueTypeField;
            }
            set {
                this.valueTypeField = value;
                this.RaisePropertyChanged("ValueType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueTypeSpecified {
            get {
                return this.valueTypeFieldSpecified;
            }
            set {
                this.valueTypeFieldSpecified = value;
                this.RaisePropertyChanged("ValueTypeSpecified");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Se" +
        "rviceInterface")]
    public class TTItemDefinition : BaseDefinition {
        
        private bool htmlEncodeField;

        private bool htmlEncodeFieldSpecified;

        private string ttIdField;
        
        private ETypeKind typeField;

        private bool typeFieldSpecified;

        private bool urlField;

        private bool urlFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool HtmlEncode {
            get {
                return this.htmlEncodeField;
            }
            set {
                this.htmlEncodeField = value;
                this.RaisePropertyChanged("HtmlEncode");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HtmlEncodeSpecified {
            get {
                return this.htmlEncodeFieldSpecified;
            }
            set {
                this.htmlEncodeFieldSpecified = value;
                this.RaisePropertyChanged("HtmlEncodeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string TtId {
            get {
                return this.ttIdField;
            }
            set {
                this.ttIdField = value;
                this.RaisePropertyChanged("TtId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public ETypeKind Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
                this.RaisePropertyChanged("Type");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
                this.RaisePropertyChanged("TypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
                this.RaisePropertyChanged("Url");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UrlSpecified {
            get {
                return this.urlFieldSpecified;
            }
            set {
                this.urlFieldSpecified = value;
                this.RaisePropertyChanged("UrlSpecified");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Se" +
        "rviceInterface")]
    public class TTDefinition : BaseDefinition {
        
        private bool sortByIdField;

        private bool sortByIdFieldSpecified;

        private TTItemDefinition[] ttFieldsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool SortById {
            get {
                return this.sortByIdField;
            }
            set {
                this.sortByIdField = value;
                this.RaisePropertyChanged("SortById");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SortByIdSpecified {
            get {
                return this.sortByIdFieldSpecified;
            }
            set {
                this.sortByIdFieldSpecified = value;
                this.RaisePropertyChanged("SortByIdSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        public TTItemDefinition[] TtFields {
            get {
                return this.ttFieldsField;
            }
            set {
                this.ttFieldsField = value;
                this.RaisePropertyChanged("TtFields");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Se" +
        "rviceInterface")]
    public class ProcessDefinition : BaseDefinition {
        
        private Process originalProcessField;
        
        private ProcessAttributeDefinition[] processAttributesField;
        
        private string[] processIdsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public Process OriginalProcess {
            get {
                return this.originalProcessField;
            }
            set {
                this.originalProcessField = value;
                this.RaisePropertyChanged("OriginalProcess");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        public ProcessAttributeDefinition[] ProcessAttributes {
            get {
                return this.processAttributesField;
            }
            set {
                this.processAttributesField = value;
                this.RaisePropertyChanged("ProcessAttributes");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] processIds {
            get {
                return this.processIdsField;
            }
            set {
                this.processIdsField = value;
                this.RaisePropertyChanged("processIds");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Process")]
    public class Process : DocumentBase {
        
        private string dBNameField;
        
        private DimensionItem[] itemsField;
        
        private bool roundToMidnightField;

        private bool roundToMidnightFieldSpecified;

        private string stepDBNameField;
        
        private ProcessStep[] stepsField;
        
        private SubProcess[] subProcessesField;
        
        private double timeoutIntervalField;

        private bool timeoutIntervalFieldSpecified;
        
        private ProcessStepTransition[] transitionsField;

        private bool useClusteredIndexField;

        private bool useClusteredIndexFieldSpecified;
        
        private string visibleSubProcessField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DBName {
            get {
                return this.dBNameField;
            }
            set {
                this.dBNameField = value;
                this.RaisePropertyChanged("DBName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentM" +
            "odels")]
        public DimensionItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
                this.RaisePropertyChanged("Items");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool RoundToMidnight {
            get {
                return this.roundToMidnightField;
            }
            set {
                this.roundToMidnightField = value;
                this.RaisePropertyChanged("RoundToMidnight");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundToMidnightSpecified {
            get {
                return this.roundToMidnightFieldSpecified;
            }
            set {
                this.roundToMidnightFieldSpecified = value;
                this.RaisePropertyChanged("RoundToMidnightSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string StepDBName {
            get {
                return this.stepDBNameField;
            }
            set {
                this.stepDBNameField = value;
                this.RaisePropertyChanged("StepDBName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public ProcessStep[] Steps {
            get {
                return this.stepsField;
            }
            set {
                this.stepsField = value;
                this.RaisePropertyChanged("Steps");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        public SubProcess[] SubProcesses {
            get {
                return this.subProcessesField;
            }
            set {
                this.subProcessesField = value;
                this.RaisePropertyChanged("SubProcesses");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public double TimeoutInterval {
            get {
                return this.timeoutIntervalField;
            }
            set {
                this.timeoutIntervalField = value;
                this.RaisePropertyChanged("TimeoutInterval");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeoutIntervalSpecified {
            get {
                return this.timeoutIntervalFieldSpecified;
            }
            set {
                this.timeoutIntervalFieldSpecified = value;
                this.RaisePropertyChanged("TimeoutIntervalSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=7)]
        public ProcessStepTransition[] Transitions {
            get {
                return this.transitionsField;
            }
            set {
                this.transitionsField = value;
                this.RaisePropertyChanged("Transitions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool UseClusteredIndex {
            get {
                return this.useClusteredIndexField;
            }
            set {
                this.useClusteredIndexField = value;
                this.RaisePropertyChanged("UseClusteredIndex");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseClusteredIndexSpecified {
            get {
                return this.useClusteredIndexFieldSpecified;
            }
            set {
                this.useClusteredIndexFieldSpecified = value;
                this.RaisePropertyChanged("UseClusteredIndexSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string VisibleSubProcess {
            get {
                return this.visibleSubProcessField;
            }
            set {
                this.visibleSubProcessField = value;
                this.RaisePropertyChanged("VisibleSubProcess");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels" +
        "")]
    public class InsightObjectReferenceOfFormatVV0nBBdb : DocumentReferenceBase {
        
        private Format document1Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Document", IsNullable=true, Order=0)]
        public Format Document1 {
            get {
                return this.document1Field;
            }
            set {
                this.document1Field = value;
                this.RaisePropertyChanged("Document1");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels" +
        "")]
    public class MetricDimensionItem : DimensionItem {
        
        private bool inheritedField;

        private bool inheritedFieldSpecified;

        private bool isVirtualField;

        private bool isVirtualFieldSpecified;

        private string mPATDBNameField;
        
        private string metricIdField;

        private bool preAggregateField;

        private bool preAggregateFieldSpecified;

        private TimeAggregationKind timeAggregationField;

        private bool timeAggregationFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool Inherited {
            get {
                return this.inheritedField;
            }
            set {
                this.inheritedField = value;
                this.RaisePropertyChanged("Inherited");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InheritedSpecified {
            get {
                return this.inheritedFieldSpecified;
            }
            set {
                this.inheritedFieldSpecified = value;
                this.RaisePropertyChanged("InheritedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsVirtual {
            get {
                return this.isVirtualField;
            }
            set {
                this.isVirtualField = value;
                this.RaisePropertyChanged("IsVirtual");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsVirtualSpecified {
            get {
                return this.isVirtualFieldSpecified;
            }
            set {
                this.isVirtualFieldSpecified = value;
                this.RaisePropertyChanged("IsVirtualSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string MPATDBName {
            get {
                return this.mPATDBNameField;
            }
            set {
                this.mPATDBNameField = value;
                this.RaisePropertyChanged("MPATDBName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string MetricId {
            get {
                return this.metricIdField;
            }
            set {
                this.metricIdField = value;
                this.RaisePropertyChanged("MetricId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool PreAggregate {
            get {
                return this.preAggregateField;
            }
            set {
                this.preAggregateField = value;
                this.RaisePropertyChanged("PreAggregate");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PreAggregateSpecified {
            get {
                return this.preAggregateFieldSpecified;
            }
            set {
                this.preAggregateFieldSpecified = value;
                this.RaisePropertyChanged("PreAggregateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public TimeAggregationKind TimeAggregation {
            get {
                return this.timeAggregationField;
            }
            set {
                this.timeAggregationField = value;
                this.RaisePropertyChanged("TimeAggregation");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeAggregationSpecified {
            get {
                return this.timeAggregationFieldSpecified;
            }
            set {
                this.timeAggregationFieldSpecified = value;
                this.RaisePropertyChanged("TimeAggregationSpecified");
            }
        }
    }
}
