namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OlapMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StandardMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DerivedMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RegressionMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessMetric))]
    public class Metric : RepositoryDocument
    {
        
        private string dBNameField;
        
        private InsightObjectReferenceOfFormatVV0nBBdb resultFormatField;
        
        private string timeDimensionIdField;
        
        private DimensionItem[] itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DBName {
            get {
                return this.dBNameField;
            }
            set {
                this.dBNameField = value;
                RaisePropertyChanged("DBName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public InsightObjectReferenceOfFormatVV0nBBdb ResultFormat {
            get {
                return this.resultFormatField;
            }
            set {
                this.resultFormatField = value;
                RaisePropertyChanged("ResultFormat");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string TimeDimensionId {
            get {
                return this.timeDimensionIdField;
            }
            set {
                this.timeDimensionIdField = value;
                RaisePropertyChanged("TimeDimensionId");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        public DimensionItem[] items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
                RaisePropertyChanged("items");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class OlapMetric : Metric {
        
        private OlapDrillDownTimeFormat[] applyedDateFormatField;
        
        private string dateFormatNameField;
        
        private string dateLevelNameField;
        
        private string dateTimeFieldField;
        
        private string measureField;
        
        private DocumentReferenceOfDataSourcewqKHTvmF olapConnectionField;
        
        private DocumentReferenceOfOlapDataSourceTablewqKHTvmF olapCubeField;
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Olap")]
        public OlapDrillDownTimeFormat[] ApplyedDateFormat {
            get {
                return this.applyedDateFormatField;
            }
            set {
                this.applyedDateFormatField = value;
                RaisePropertyChanged("ApplyedDateFormat");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DateFormatName {
            get {
                return this.dateFormatNameField;
            }
            set {
                this.dateFormatNameField = value;
                RaisePropertyChanged("DateFormatName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string DateLevelName {
            get {
                return this.dateLevelNameField;
            }
            set {
                this.dateLevelNameField = value;
                RaisePropertyChanged("DateLevelName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DateTimeField {
            get {
                return this.dateTimeFieldField;
            }
            set {
                this.dateTimeFieldField = value;
                RaisePropertyChanged("DateTimeField");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string Measure {
            get {
                return this.measureField;
            }
            set {
                this.measureField = value;
                RaisePropertyChanged("Measure");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public DocumentReferenceOfDataSourcewqKHTvmF OlapConnection {
            get {
                return this.olapConnectionField;
            }
            set {
                this.olapConnectionField = value;
                RaisePropertyChanged("OlapConnection");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public DocumentReferenceOfOlapDataSourceTablewqKHTvmF OlapCube {
            get {
                return this.olapCubeField;
            }
            set {
                this.olapCubeField = value;
                RaisePropertyChanged("OlapCube");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RegressionMetric))]
    public class DerivedMetric : Metric {
        
        private DerivedMetricDimensionInfo[] allDimensionsInfoField;
        
        private BaseStatement statementField;
        
        private BaseStatement timeStatementField;
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public DerivedMetricDimensionInfo[] AllDimensionsInfo {
            get {
                return this.allDimensionsInfoField;
            }
            set {
                this.allDimensionsInfoField = value;
                RaisePropertyChanged("AllDimensionsInfo");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public BaseStatement Statement {
            get {
                return this.statementField;
            }
            set {
                this.statementField = value;
                RaisePropertyChanged("Statement");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public BaseStatement TimeStatement {
            get {
                return this.timeStatementField;
            }
            set {
                this.timeStatementField = value;
                RaisePropertyChanged("TimeStatement");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class RegressionMetric : DerivedMetric {
        
        private RegressionDimension aggregateDimensionField;
        
        private DateTimeInterval analyzeTimeIntervalField;
        
        private RegressionEntry[] entriesField;
        
        private float freeCoefficientField;

        private bool freeCoefficientFieldSpecified;
        
        private RegressionStatisticValue[] statisticsField;
        
        private DocumentReferenceOfMetricwqKHTvmF targetMetricField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public RegressionDimension AggregateDimension {
            get {
                return this.aggregateDimensionField;
            }
            set {
                this.aggregateDimensionField = value;
                RaisePropertyChanged("AggregateDimension");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public DateTimeInterval AnalyzeTimeInterval {
            get {
                return this.analyzeTimeIntervalField;
            }
            set {
                this.analyzeTimeIntervalField = value;
                RaisePropertyChanged("AnalyzeTimeInterval");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        public RegressionEntry[] Entries {
            get {
                return this.entriesField;
            }
            set {
                this.entriesField = value;
                RaisePropertyChanged("Entries");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public float FreeCoefficient {
            get {
                return this.freeCoefficientField;
            }
            set {
                this.freeCoefficientField = value;
                RaisePropertyChanged("FreeCoefficient");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeCoefficientSpecified {
            get {
                return this.freeCoefficientFieldSpecified;
            }
            set {
                this.freeCoefficientFieldSpecified = value;
                RaisePropertyChanged("FreeCoefficientSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public RegressionStatisticValue[] Statistics {
            get {
                return this.statisticsField;
            }
            set {
                this.statisticsField = value;
                RaisePropertyChanged("Statistics");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public DocumentReferenceOfMetricwqKHTvmF TargetMetric {
            get {
                return this.targetMetricField;
            }
            set {
                this.targetMetricField = value;
                RaisePropertyChanged("TargetMetric");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels.DBMappings")]
    public class DBMappingDataSource : DBMappingSourceBase {
        
        private DocumentReferenceOfDataSourcewqKHTvmF dataSourceField;
        
        private DocumentReferenceOfDataSourceTablewqKHTvmF sourceDocumentField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public DocumentReferenceOfDataSourcewqKHTvmF DataSource {
            get {
                return this.dataSourceField;
            }
            set {
                this.dataSourceField = value;
                RaisePropertyChanged("DataSource");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public DocumentReferenceOfDataSourceTablewqKHTvmF SourceDocument {
            get {
                return this.sourceDocumentField;
            }
            set {
                this.sourceDocumentField = value;
                RaisePropertyChanged("SourceDocument");
            }
        }
    }
}
