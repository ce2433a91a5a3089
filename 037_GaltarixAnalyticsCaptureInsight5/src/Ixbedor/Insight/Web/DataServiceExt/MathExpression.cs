namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.KPITypeData.Statements")]
    public class MathExpression : BaseStatement {
        
        private BaseExpressionElement[] expressionElementsField;
        
        private bool isBooleanField;
        
        private bool isBooleanFieldSpecified;
        
        private bool useCaseUIField;
        
        private bool useCaseUIFieldSpecified;

        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.KPITypeData.Interfaces")]
        public BaseExpressionElement[] ExpressionElements {
            get {
                return this.expressionElementsField;
            }
            set {
                this.expressionElementsField = value;
                this.RaisePropertyChanged("ExpressionElements");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsBoolean {
            get {
                return this.isBooleanField;
            }
            set {
                this.isBooleanField = value;
                this.RaisePropertyChanged("IsBoolean");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsBooleanSpecified {
            get {
                return this.isBooleanFieldSpecified;
            }
            set {
                this.isBooleanFieldSpecified = value;
                this.RaisePropertyChanged("IsBooleanSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool UseCaseUI {
            get {
                return this.useCaseUIField;
            }
            set {
                this.useCaseUIField = value;
                this.RaisePropertyChanged("UseCaseUI");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseCaseUISpecified {
            get {
                return this.useCaseUIFieldSpecified;
            }
            set {
                this.useCaseUIFieldSpecified = value;
                this.RaisePropertyChanged("UseCaseUISpecified");
            }
        }
    }
}
