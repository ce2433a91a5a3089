namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    public class ConstantDocument : DocumentBase {
        private bool directlyField;
        
        private bool directlyFieldSpecified;
        
        private bool isLocalizableField;
        
        private bool isLocalizableFieldSpecified;
        
        private ETypeKind typeField;
        
        private bool typeFieldSpecified;
        
        private string valueField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool Directly {
            get {
                return this.directlyField;
            }
            set {
                this.directlyField = value;
                this.RaisePropertyChanged("Directly");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DirectlySpecified {
            get {
                return this.directlyFieldSpecified;
            }
            set {
                this.directlyFieldSpecified = value;
                this.RaisePropertyChanged("DirectlySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
                this.RaisePropertyChanged("Value");
            }
        }
    }
}
