namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricPool))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OlapDocument))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Metric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OlapMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StandardMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DerivedMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RegressionMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessMetric))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TranslationTable))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LightRecordDocument))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordDocument))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentMo" +
        "dels")]
    public class RepositoryDocument : DocumentBase {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentMo" +
        "dels")]
    public class MetricPool : RepositoryDocument {
        
        private DocumentReferenceOfStandardMetricwqKHTvmF[] generatedMetricsField;
        
        private StandardMetric templateField;
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.Common.Reposit" +
            "oryInterfaces")]
        public DocumentReferenceOfStandardMetricwqKHTvmF[] GeneratedMetrics {
            get {
                return this.generatedMetricsField;
            }
            set {
                this.generatedMetricsField = value;
                this.RaisePropertyChanged("GeneratedMetrics");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public StandardMetric Template {
            get {
                return this.templateField;
            }
            set {
                this.templateField = value;
                this.RaisePropertyChanged("Template");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentMo" +
        "dels")]
    public class StandardMetric : Metric {
        
        private DBMapping dBMappingField;
        
        private SpecialQueryDefinition[] optimizedQueriesField;
        
        private ECalculationMethod optimizedQueryStrategyField;
        
        private bool optimizedQueryStrategyFieldSpecified;
        
        private MetricPreAggregation preAggregationField;
        
        private bool rebuildIndexesField;
        
        private bool rebuildIndexesFieldSpecified;
        
        private DocumentStorageSettings storageSettingsField;
        
        private bool useClusteredIndexField;
        
        private bool useClusteredIndexFieldSpecified;
        
        private string valueDimensionIdField;
        
        private string weightDimensionIdField;
        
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
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Engine" +
            "StorageSchema.ExternalData.ExternalKPI")]
        public SpecialQueryDefinition[] OptimizedQueries {
            get {
                return this.optimizedQueriesField;
            }
            set {
                this.optimizedQueriesField = value;
                this.RaisePropertyChanged("OptimizedQueries");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public ECalculationMethod OptimizedQueryStrategy {
            get {
                return this.optimizedQueryStrategyField;
            }
            set {
                this.optimizedQueryStrategyField = value;
                this.RaisePropertyChanged("OptimizedQueryStrategy");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OptimizedQueryStrategySpecified {
            get {
                return this.optimizedQueryStrategyFieldSpecified;
            }
            set {
                this.optimizedQueryStrategyFieldSpecified = value;
                this.RaisePropertyChanged("OptimizedQueryStrategySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public MetricPreAggregation PreAggregation {
            get {
                return this.preAggregationField;
            }
            set {
                this.preAggregationField = value;
                this.RaisePropertyChanged("PreAggregation");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public DocumentStorageSettings StorageSettings {
            get {
                return this.storageSettingsField;
            }
            set {
                this.storageSettingsField = value;
                this.RaisePropertyChanged("StorageSettings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool UseClusteredIndex {
            get {
                return this.useClusteredIndexField;
            }
            set {
                this.useClusteredIndexField = value;
                this.RaisePropertyChanged("UseClusteredIndex");
            }
        }
        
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string ValueDimensionId {
            get {
                return this.valueDimensionIdField;
            }
            set {
                this.valueDimensionIdField = value;
                this.RaisePropertyChanged("ValueDimensionId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string WeightDimensionId {
            get {
                return this.weightDimensionIdField;
            }
            set {
                this.weightDimensionIdField = value;
                this.RaisePropertyChanged("WeightDimensionId");
            }
        }
    }
}
