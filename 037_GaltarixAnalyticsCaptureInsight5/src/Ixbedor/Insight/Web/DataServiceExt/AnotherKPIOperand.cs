namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands")]
    public class AnotherKPIOperand : BaseOperand {
        
        private string idField;
        
        private ETypeKind kPIResultTypeField;
        
        private bool kPIResultTypeFieldSpecified;
        
        private DocumentReferenceOfMetricwqKHTvmF metricField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ETypeKind KPIResultType {
            get {
                return this.kPIResultTypeField;
            }
            set {
                this.kPIResultTypeField = value;
                this.RaisePropertyChanged("KPIResultType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KPIResultTypeSpecified {
            get {
                return this.kPIResultTypeFieldSpecified;
            }
            set {
                this.kPIResultTypeFieldSpecified = value;
                this.RaisePropertyChanged("KPIResultTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public DocumentReferenceOfMetricwqKHTvmF Metric {
            get {
                return this.metricField;
            }
            set {
                this.metricField = value;
                this.RaisePropertyChanged("Metric");
            }
        }
    }
}
