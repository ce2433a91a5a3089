namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DataSourceWSComplexField))]
    public class DataSourceWSField : DataSourceField {
        
        private FuncOfstringTypeU6ho3Bhd getTypeByIdField;
        
        private string nameField;
        
        private int parameterIndexField;
        
        private bool parameterIndexFieldSpecified;
        
        private EWSParameterType parameterTypeField;
        
        private bool parameterTypeFieldSpecified;
        
        private StructureType[] typePathField;
        
        private string typeStringField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public FuncOfstringTypeU6ho3Bhd GetTypeById {
            get {
                return this.getTypeByIdField;
            }
            set {
                this.getTypeByIdField = value;
                this.RaisePropertyChanged("GetTypeById");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int ParameterIndex {
            get {
                return this.parameterIndexField;
            }
            set {
                this.parameterIndexField = value;
                this.RaisePropertyChanged("ParameterIndex");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParameterIndexSpecified {
            get {
                return this.parameterIndexFieldSpecified;
            }
            set {
                this.parameterIndexFieldSpecified = value;
                this.RaisePropertyChanged("ParameterIndexSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public EWSParameterType ParameterType {
            get {
                return this.parameterTypeField;
            }
            set {
                this.parameterTypeField = value;
                this.RaisePropertyChanged("ParameterType");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParameterTypeSpecified {
            get {
                return this.parameterTypeFieldSpecified;
            }
            set {
                this.parameterTypeFieldSpecified = value;
                this.RaisePropertyChanged("ParameterTypeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DBCore")]
        public StructureType[] TypePath {
            get {
                return this.typePathField;
            }
            set {
                this.typePathField = value;
                this.RaisePropertyChanged("TypePath");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string TypeString {
            get {
                return this.typeStringField;
            }
            set {
                this.typeStringField = value;
                this.RaisePropertyChanged("TypeString");
            }
        }
    }
}
