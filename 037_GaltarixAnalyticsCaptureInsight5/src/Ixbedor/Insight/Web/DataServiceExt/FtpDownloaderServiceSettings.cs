namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.ApplicationProperties" +
        ".Settings")]
    public class FtpDownloaderServiceSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int ftpClientAbortTimeoutField;
        
        private bool ftpClientAbortTimeoutFieldSpecified;

        private string ftpClientAbortTimeoutStringField;

        private int ftpClientTimeoutField;
        
        private bool ftpClientTimeoutFieldSpecified;

        private string ftpClientTimeoutStringField;

        private string gpgHomeField;

        private string gpgPathField;

        private int gpgTimeoutField;

        private bool gpgTimeoutFieldSpecified;

        private string gpgTimeoutStringField;

        private int maximumParallelConnectionsLimitField;

        private bool maximumParallelConnectionsLimitFieldSpecified;

        private int writeBufferLengthField;

        private bool writeBufferLengthFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int FtpClientAbortTimeout {
            get {
                return this.ftpClientAbortTimeoutField;
            }
            set {
                this.ftpClientAbortTimeoutField = value;
                this.RaisePropertyChanged("FtpClientAbortTimeout");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FtpClientAbortTimeoutSpecified {
            get {
                return this.ftpClientAbortTimeoutFieldSpecified;
            }
            set {
                this.ftpClientAbortTimeoutFieldSpecified = value;
                this.RaisePropertyChanged("FtpClientAbortTimeoutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string FtpClientAbortTimeoutString {
            get {
                return this.ftpClientAbortTimeoutStringField;
            }
            set {
                this.ftpClientAbortTimeoutStringField = value;
                this.RaisePropertyChanged("FtpClientAbortTimeoutString");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int FtpClientTimeout {
            get {
                return this.ftpClientTimeoutField;
            }
            set {
                this.ftpClientTimeoutField = value;
                this.RaisePropertyChanged("FtpClientTimeout");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FtpClientTimeoutSpecified {
            get {
                return this.ftpClientTimeoutFieldSpecified;
            }
            set {
                this.ftpClientTimeoutFieldSpecified = value;
                this.RaisePropertyChanged("FtpClientTimeoutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string FtpClientTimeoutString {
            get {
                return this.ftpClientTimeoutStringField;
            }
            set {
                this.ftpClientTimeoutStringField = value;
                this.RaisePropertyChanged("FtpClientTimeoutString");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string GpgHome {
            get {
                return this.gpgHomeField;
            }
            set {
                this.gpgHomeField = value;
                this.RaisePropertyChanged("GpgHome");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string GpgPath {
            get {
                return this.gpgPathField;
            }
            set {
                this.gpgPathField = value;
                this.RaisePropertyChanged("GpgPath");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int GpgTimeout {
            get {
                return this.gpgTimeoutField;
            }
            set {
                this.gpgTimeoutField = value;
                this.RaisePropertyChanged("GpgTimeout");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GpgTimeoutSpecified {
            get {
                return this.gpgTimeoutFieldSpecified;
            }
            set {
                this.gpgTimeoutFieldSpecified = value;
                this.RaisePropertyChanged("GpgTimeoutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string GpgTimeoutString {
            get {
                return this.gpgTimeoutStringField;
            }
            set {
                this.gpgTimeoutStringField = value;
                this.RaisePropertyChanged("GpgTimeoutString");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int MaximumParallelConnectionsLimit {
            get {
                return this.maximumParallelConnectionsLimitField;
            }
            set {
                this.maximumParallelConnectionsLimitField = value;
                this.RaisePropertyChanged("MaximumParallelConnectionsLimit");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumParallelConnectionsLimitSpecified {
            get {
                return this.maximumParallelConnectionsLimitFieldSpecified;
            }
            set {
                this.maximumParallelConnectionsLimitFieldSpecified = value;
                this.RaisePropertyChanged("MaximumParallelConnectionsLimitSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public int WriteBufferLength {
            get {
                return this.writeBufferLengthField;
            }
            set {
                this.writeBufferLengthField = value;
                this.RaisePropertyChanged("WriteBufferLength");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WriteBufferLengthSpecified {
            get {
                return this.writeBufferLengthFieldSpecified;
            }
            set {
                this.writeBufferLengthFieldSpecified = value;
                this.RaisePropertyChanged("WriteBufferLengthSpecified");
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
