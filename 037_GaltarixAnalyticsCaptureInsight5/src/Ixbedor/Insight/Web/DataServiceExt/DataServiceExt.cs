namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class PrintSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool multiPageReportField;
        
        private bool multiPageReportFieldSpecified;
        
        private bool printBorderField;
        
        private bool printBorderFieldSpecified;
        
        private bool printComponentField;
        
        private bool printComponentFieldSpecified;
        
        private bool printTitleField;
        
        private bool printTitleFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool MultiPageReport {
            get {
                return this.multiPageReportField;
            }
            set {
                this.multiPageReportField = value;
                this.RaisePropertyChanged("MultiPageReport");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiPageReportSpecified {
            get {
                return this.multiPageReportFieldSpecified;
            }
            set {
                this.multiPageReportFieldSpecified = value;
                this.RaisePropertyChanged("MultiPageReportSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool PrintBorder {
            get {
                return this.printBorderField;
            }
            set {
                this.printBorderField = value;
                this.RaisePropertyChanged("PrintBorder");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintBorderSpecified {
            get {
                return this.printBorderFieldSpecified;
            }
            set {
                this.printBorderFieldSpecified = value;
                this.RaisePropertyChanged("PrintBorderSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool PrintComponent {
            get {
                return this.printComponentField;
            }
            set {
                this.printComponentField = value;
                this.RaisePropertyChanged("PrintComponent");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintComponentSpecified {
            get {
                return this.printComponentFieldSpecified;
            }
            set {
                this.printComponentFieldSpecified = value;
                this.RaisePropertyChanged("PrintComponentSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool PrintTitle {
            get {
                return this.printTitleField;
            }
            set {
                this.printTitleField = value;
                this.RaisePropertyChanged("PrintTitle");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrintTitleSpecified {
            get {
                return this.printTitleFieldSpecified;
            }
            set {
                this.printTitleFieldSpecified = value;
                this.RaisePropertyChanged("PrintTitleSpecified");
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class TrellisAxis : object, System.ComponentModel.INotifyPropertyChanged {
        private int itemsNumberField;
        
        private bool itemsNumberFieldSpecified;
        
        private int paddingField;
        
        private bool paddingFieldSpecified;
        
        private bool resizableField;
        
        private bool resizableFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int ItemsNumber {
            get {
                return this.itemsNumberField;
            }
            set {
                this.itemsNumberField = value;
                this.RaisePropertyChanged("ItemsNumber");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemsNumberSpecified {
            get {
                return this.itemsNumberFieldSpecified;
            }
            set {
                this.itemsNumberFieldSpecified = value;
                this.RaisePropertyChanged("ItemsNumberSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Padding {
            get {
                return this.paddingField;
            }
            set {
                this.paddingField = value;
                this.RaisePropertyChanged("Padding");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PaddingSpecified {
            get {
                return this.paddingFieldSpecified;
            }
            set {
                this.paddingFieldSpecified = value;
                this.RaisePropertyChanged("PaddingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool Resizable {
            get {
                return this.resizableField;
            }
            set {
                this.resizableField = value;
                this.RaisePropertyChanged("Resizable");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResizableSpecified {
            get {
                return this.resizableFieldSpecified;
            }
            set {
                this.resizableFieldSpecified = value;
                this.RaisePropertyChanged("ResizableSpecified");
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appe" +
        "arances")]
    public partial class SimpleModeSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private MenuStyle menuItemsStyleField;
        
        private ESingleSelectionMenuOrientation menuOrientationField;
        
        private bool menuOrientationFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public MenuStyle MenuItemsStyle {
            get {
                return this.menuItemsStyleField;
            }
            set {
                this.menuItemsStyleField = value;
                this.RaisePropertyChanged("MenuItemsStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ESingleSelectionMenuOrientation MenuOrientation {
            get {
                return this.menuOrientationField;
            }
            set {
                this.menuOrientationField = value;
                this.RaisePropertyChanged("MenuOrientation");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MenuOrientationSpecified {
            get {
                return this.menuOrientationFieldSpecified;
            }
            set {
                this.menuOrientationFieldSpecified = value;
                this.RaisePropertyChanged("MenuOrientationSpecified");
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components")]
    public partial class MenuStyle : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string defaultBorderStyleNameField;
        
        private string defaultStyleNameField;
        
        private string hoverBorderStyleNameField;
        
        private string hoverStyleNameField;
        
        private string openedBorderStyleNameField;
        
        private string openedStyleNameField;
        
        private string selectedBorderStyleNameField;
        
        private string selectedStyleNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DefaultBorderStyleName {
            get {
                return this.defaultBorderStyleNameField;
            }
            set {
                this.defaultBorderStyleNameField = value;
                this.RaisePropertyChanged("DefaultBorderStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DefaultStyleName {
            get {
                return this.defaultStyleNameField;
            }
            set {
                this.defaultStyleNameField = value;
                this.RaisePropertyChanged("DefaultStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string HoverBorderStyleName {
            get {
                return this.hoverBorderStyleNameField;
            }
            set {
                this.hoverBorderStyleNameField = value;
                this.RaisePropertyChanged("HoverBorderStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string HoverStyleName {
            get {
                return this.hoverStyleNameField;
            }
            set {
                this.hoverStyleNameField = value;
                this.RaisePropertyChanged("HoverStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string OpenedBorderStyleName {
            get {
                return this.openedBorderStyleNameField;
            }
            set {
                this.openedBorderStyleNameField = value;
                this.RaisePropertyChanged("OpenedBorderStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string OpenedStyleName {
            get {
                return this.openedStyleNameField;
            }
            set {
                this.openedStyleNameField = value;
                this.RaisePropertyChanged("OpenedStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string SelectedBorderStyleName {
            get {
                return this.selectedBorderStyleNameField;
            }
            set {
                this.selectedBorderStyleNameField = value;
                this.RaisePropertyChanged("SelectedBorderStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string SelectedStyleName {
            get {
                return this.selectedStyleNameField;
            }
            set {
                this.selectedStyleNameField = value;
                this.RaisePropertyChanged("SelectedStyleName");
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
