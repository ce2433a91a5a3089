namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class ProcessMetric : Metric {
        
        private DBMapping dBMappingField;
        
        private ProcessMetricDefinition definitionField;
        
        private ProcessFilterOptions filterOptionsField;
        
        private DocumentReferenceOfProcessJ1_SardUY processField;
        
        private DocumentStorageSettings storageSettingsField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public DBMapping DBMapping {
            get {
                return this.dBMappingField;
            }
            set {
                this.dBMappingField = value;
                this.RaisePropertyChanged("DBMapping");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public ProcessMetricDefinition Definition {
            get {
                return this.definitionField;
            }
            set {
                this.definitionField = value;
                this.RaisePropertyChanged("Definition");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public ProcessFilterOptions FilterOptions {
            get {
                return this.filterOptionsField;
            }
            set {
                this.filterOptionsField = value;
                this.RaisePropertyChanged("FilterOptions");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public DocumentReferenceOfProcessJ1_SardUY Process {
            get {
                return this.processField;
            }
            set {
                this.processField = value;
                this.RaisePropertyChanged("Process");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public DocumentStorageSettings StorageSettings {
            get {
                return this.storageSettingsField;
            }
            set {
                this.storageSettingsField = value;
                this.RaisePropertyChanged("StorageSettings");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class ProcessQueueDefinition : ProcessMetricDefinition {
        
        private ProcessQueueMeasure measureField;
        
        private bool measureFieldSpecified;
        
        private int stepField;
        
        private bool stepFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ProcessQueueMeasure Measure {
            get {
                return this.measureField;
            }
            set {
                this.measureField = value;
                this.RaisePropertyChanged("Measure");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MeasureSpecified {
            get {
                return this.measureFieldSpecified;
            }
            set {
                this.measureFieldSpecified = value;
                this.RaisePropertyChanged("MeasureSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Step {
            get {
                return this.stepField;
            }
            set {
                this.stepField = value;
                this.RaisePropertyChanged("Step");
            }
        }
        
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class ProcessTimingDefinition : ProcessMetricDefinition {
        
        private AggregationType aggregationField;
        
        private bool aggregationFieldSpecified;
        
        private int fromStepField;
        
        private bool fromStepFieldSpecified;
        
        private int toStepField;
        
        private bool toStepFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public AggregationType Aggregation {
            get {
                return this.aggregationField;
            }
            set {
                this.aggregationField = value;
                this.RaisePropertyChanged("Aggregation");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AggregationSpecified {
            get {
                return this.aggregationFieldSpecified;
            }
            set {
                this.aggregationFieldSpecified = value;
                this.RaisePropertyChanged("AggregationSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int FromStep {
            get {
                return this.fromStepField;
            }
            set {
                this.fromStepField = value;
                this.RaisePropertyChanged("FromStep");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FromStepSpecified {
            get {
                return this.fromStepFieldSpecified;
            }
            set {
                this.fromStepFieldSpecified = value;
                this.RaisePropertyChanged("FromStepSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int ToStep {
            get {
                return this.toStepField;
            }
            set {
                this.toStepField = value;
                this.RaisePropertyChanged("ToStep");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToStepSpecified {
            get {
                return this.toStepFieldSpecified;
            }
            set {
                this.toStepFieldSpecified = value;
                this.RaisePropertyChanged("ToStepSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class ProcessRatioDefinition : ProcessMetricDefinition {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class ProcessCountDefinition : ProcessMetricDefinition {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class OlapDocument : RepositoryDocument {
        
        private string dateFormatNameField;
        
        private string dateLevelNameField;
        
        private string dateTimeFieldField;
        
        private DimensionItem[] dimensionsField;
        
        private OlapMeasure[] measuresField;
        
        private OlapReference[] metricsField;
        
        private DocumentReferenceOfDataSourcewqKHTvmF olapConnectionField;
        
        private DocumentReferenceOfOlapDataSourceTablewqKHTvmF olapCubeField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DateFormatName {
            get {
                return this.dateFormatNameField;
            }
            set {
                this.dateFormatNameField = value;
                this.RaisePropertyChanged("DateFormatName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DateLevelName {
            get {
                return this.dateLevelNameField;
            }
            set {
                this.dateLevelNameField = value;
                this.RaisePropertyChanged("DateLevelName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string DateTimeField {
            get {
                return this.dateTimeFieldField;
            }
            set {
                this.dateTimeFieldField = value;
                this.RaisePropertyChanged("DateTimeField");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        public DimensionItem[] Dimensions {
            get {
                return this.dimensionsField;
            }
            set {
                this.dimensionsField = value;
                this.RaisePropertyChanged("Dimensions");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public OlapMeasure[] Measures {
            get {
                return this.measuresField;
            }
            set {
                this.measuresField = value;
                this.RaisePropertyChanged("Measures");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        public OlapReference[] Metrics {
            get {
                return this.metricsField;
            }
            set {
                this.metricsField = value;
                this.RaisePropertyChanged("Metrics");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public DocumentReferenceOfDataSourcewqKHTvmF OlapConnection {
            get {
                return this.olapConnectionField;
            }
            set {
                this.olapConnectionField = value;
                this.RaisePropertyChanged("OlapConnection");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public DocumentReferenceOfOlapDataSourceTablewqKHTvmF OlapCube {
            get {
                return this.olapCubeField;
            }
            set {
                this.olapCubeField = value;
                this.RaisePropertyChanged("OlapCube");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class TranslationTable : RepositoryDocument {
        
        private DBMapping dBMappingField;
        
        private string dBNameField;
        
        private bool incompleteField;
        
        private bool incompleteFieldSpecified;
        
        private bool isLocalizableField;
        
        private bool isLocalizableFieldSpecified;
        
        private DimensionItem[] itemsField;
        
        private string orderByFieldField;
        
        private bool showAllValuesField;
        
        private bool showAllValuesFieldSpecified;
        
        private System.Data.DataSet[] staticElementsField;
        
        private ETranslationTableKind tableKindField;
        
        private bool tableKindFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public DBMapping DBMapping {
            get {
                return this.dBMappingField;
            }
            set {
                this.dBMappingField = value;
                this.RaisePropertyChanged("DBMapping");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DBName {
            get {
                return this.dBNameField;
            }
            set {
                this.dBNameField = value;
                this.RaisePropertyChanged("DBName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool Incomplete {
            get {
                return this.incompleteField;
            }
            set {
                this.incompleteField = value;
                this.RaisePropertyChanged("Incomplete");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncompleteSpecified {
            get {
                return this.incompleteFieldSpecified;
            }
            set {
                this.incompleteFieldSpecified = value;
                this.RaisePropertyChanged("IncompleteSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool IsLocalizable {
            get {
                return this.isLocalizableField;
            }
            set {
                this.isLocalizableField = value;
                this.RaisePropertyChanged("IsLocalizable");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLocalizableSpecified {
            get {
                return this.isLocalizableFieldSpecified;
            }
            set {
                this.isLocalizableFieldSpecified = value;
                this.RaisePropertyChanged("IsLocalizableSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public DimensionItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
                this.RaisePropertyChanged("Items");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string OrderByField {
            get {
                return this.orderByFieldField;
            }
            set {
                this.orderByFieldField = value;
                this.RaisePropertyChanged("OrderByField");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool ShowAllValues {
            get {
                return this.showAllValuesField;
            }
            set {
                this.showAllValuesField = value;
                this.RaisePropertyChanged("ShowAllValues");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowAllValuesSpecified {
            get {
                return this.showAllValuesFieldSpecified;
            }
            set {
                this.showAllValuesFieldSpecified = value;
                this.RaisePropertyChanged("ShowAllValuesSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=7)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TranslationTableElement", Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.TranslationTab" +
            "les")]
        public System.Data.DataSet[] StaticElements {
            get {
                return this.staticElementsField;
            }
            set {
                this.staticElementsField = value;
                this.RaisePropertyChanged("StaticElements");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public ETranslationTableKind TableKind {
            get {
                return this.tableKindField;
            }
            set {
                this.tableKindField = value;
                this.RaisePropertyChanged("TableKind");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TableKindSpecified {
            get {
                return this.tableKindFieldSpecified;
            }
            set {
                this.tableKindFieldSpecified = value;
                this.RaisePropertyChanged("TableKindSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordDocument))]
    public class LightRecordDocument : RepositoryDocument {
        
        private string dBNameField;
        
        private DimensionItem[] itemsField;
        
        private DocumentStorageSettings storageSettingsField;
        
        private string timeDimensionIdField;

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
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        public DimensionItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
                this.RaisePropertyChanged("Items");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public DocumentStorageSettings StorageSettings {
            get {
                return this.storageSettingsField;
            }
            set {
                this.storageSettingsField = value;
                this.RaisePropertyChanged("StorageSettings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string TimeDimensionId {
            get {
                return this.timeDimensionIdField;
            }
            set {
                this.timeDimensionIdField = value;
                this.RaisePropertyChanged("TimeDimensionId");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class RecordDocument : LightRecordDocument {
        
        private DBMapping dBMappingField;
        
        private bool isDirectQueryField;
        
        private bool isDirectQueryFieldSpecified;
        
        private bool overwriteByRecordTimeOnlyField;
        
        private bool overwriteByRecordTimeOnlyFieldSpecified;
        
        private bool rebuildIndexesField;
        
        private bool rebuildIndexesFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public DBMapping DBMapping {
            get {
                return this.dBMappingField;
            }
            set {
                this.dBMappingField = value;
                this.RaisePropertyChanged("DBMapping");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsDirectQuery {
            get {
                return this.isDirectQueryField;
            }
            set {
                this.isDirectQueryField = value;
                this.RaisePropertyChanged("IsDirectQuery");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsDirectQuerySpecified {
            get {
                return this.isDirectQueryFieldSpecified;
            }
            set {
                this.isDirectQueryFieldSpecified = value;
                this.RaisePropertyChanged("IsDirectQuerySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool OverwriteByRecordTimeOnly {
            get {
                return this.overwriteByRecordTimeOnlyField;
            }
            set {
                this.overwriteByRecordTimeOnlyField = value;
                this.RaisePropertyChanged("OverwriteByRecordTimeOnly");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverwriteByRecordTimeOnlySpecified {
            get {
                return this.overwriteByRecordTimeOnlyFieldSpecified;
            }
            set {
                this.overwriteByRecordTimeOnlyFieldSpecified = value;
                this.RaisePropertyChanged("OverwriteByRecordTimeOnlySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool RebuildIndexes {
            get {
                return this.rebuildIndexesField;
            }
            set {
                this.rebuildIndexesField = value;
                this.RaisePropertyChanged("RebuildIndexes");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RebuildIndexesSpecified {
            get {
                return this.rebuildIndexesFieldSpecified;
            }
            set {
                this.rebuildIndexesFieldSpecified = value;
                this.RaisePropertyChanged("RebuildIndexesSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs")]
    public class FilterPeerGroupDocument : DocumentBase {
        
        private string dimensionNameField;
        
        private DimensionFilterValue[] valuesField;
        
        private EInsightObjectVisibility visibilityField;
        
        private bool visibilityFieldSpecified;
        
        private string[] visibleForRolesField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DimensionName {
            get {
                return this.dimensionNameField;
            }
            set {
                this.dimensionNameField = value;
                this.RaisePropertyChanged("DimensionName");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DataService")]
        public DimensionFilterValue[] Values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
                this.RaisePropertyChanged("Values");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EInsightObjectVisibility Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
                this.RaisePropertyChanged("Visibility");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VisibilitySpecified {
            get {
                return this.visibilityFieldSpecified;
            }
            set {
                this.visibilityFieldSpecified = value;
                this.RaisePropertyChanged("VisibilitySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public string[] VisibleForRoles {
            get {
                return this.visibleForRolesField;
            }
            set {
                this.visibleForRolesField = value;
                this.RaisePropertyChanged("VisibleForRoles");
            }
        }
    }
}
