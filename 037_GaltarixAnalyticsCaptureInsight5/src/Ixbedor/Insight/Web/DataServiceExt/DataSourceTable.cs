namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OlapDataSourceTable))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DataSourceWSMethod))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EmbededDataSourceTable))]
    public class DataSourceTable : DocumentBase {
        
        private DataSourceField[] itemsField;

        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public DataSourceField[] items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
                this.RaisePropertyChanged("items");
            }
        }
    }
}
