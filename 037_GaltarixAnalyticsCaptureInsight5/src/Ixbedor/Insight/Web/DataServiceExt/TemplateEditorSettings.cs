namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.ApplicationProperties" +
        ".Settings")]
    public class TemplateEditorSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string folderForTemplatesField;

        private int previewStringCountField;

        private bool previewStringCountFieldSpecified;

        private int recordSamplesCountField;

        private bool recordSamplesCountFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string FolderForTemplates {
            get {
                return this.folderForTemplatesField;
            }
            set {
                this.folderForTemplatesField = value;
                this.RaisePropertyChanged("FolderForTemplates");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int PreviewStringCount {
            get {
                return this.previewStringCountField;
            }
            set {
                this.previewStringCountField = value;
                this.RaisePropertyChanged("PreviewStringCount");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PreviewStringCountSpecified {
            get {
                return this.previewStringCountFieldSpecified;
            }
            set {
                this.previewStringCountFieldSpecified = value;
                this.RaisePropertyChanged("PreviewStringCountSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int RecordSamplesCount {
            get {
                return this.recordSamplesCountField;
            }
            set {
                this.recordSamplesCountField = value;
                this.RaisePropertyChanged("RecordSamplesCount");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RecordSamplesCountSpecified {
            get {
                return this.recordSamplesCountFieldSpecified;
            }
            set {
                this.recordSamplesCountFieldSpecified = value;
                this.RaisePropertyChanged("RecordSamplesCountSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
