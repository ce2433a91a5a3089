namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands")]
    public class ConditionalOperand : BaseOperand {
        
        private ConditionalCase[] casesField;
        
        private BaseStatement defaultStatementField;

        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public ConditionalCase[] Cases {
            get {
                return this.casesField;
            }
            set {
                this.casesField = value;
                this.RaisePropertyChanged("Cases");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public BaseStatement DefaultStatement {
            get {
                return this.defaultStatementField;
            }
            set {
                this.defaultStatementField = value;
                this.RaisePropertyChanged("DefaultStatement");
            }
        }
    }
}
