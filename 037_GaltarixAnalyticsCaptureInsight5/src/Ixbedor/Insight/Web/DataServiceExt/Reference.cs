namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearance" +
        "s")]
    public partial class SeriesAppearance : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string captionField;
        
        private bool colorByValueField;
        
        private bool colorByValueFieldSpecified;
        
        private EColorRangeType colorRangeTypeField;
        
        private bool colorRangeTypeFieldSpecified;
        
        private EColorType colorTypeField;
        
        private bool colorTypeFieldSpecified;
        
        private string colorsNameField;
        
        private int columnWidthField;
        
        private bool columnWidthFieldSpecified;
        
        private bool customCaptionField;
        
        private bool customCaptionFieldSpecified;
        
        private string customColorField;
        
        private bool fixedWidthField;
        
        private bool fixedWidthFieldSpecified;
        
        private string formatNameField;
        
        private string headerHoverStyleNameField;
        
        private string headerTextStyleNameField;
        
        private SeriesLabelSettings labelSettingsField;
        
        private int maxNumberOfCharactersField;
        
        private bool maxNumberOfCharactersFieldSpecified;
        
        private SeriesView seriesViewField;
        
        private string textStyleNameField;
        
        private bool useCustomFormatField;
        
        private bool useCustomFormatFieldSpecified;
        
        private bool useDataAlignForHeaderField;
        
        private bool useDataAlignForHeaderFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
                this.RaisePropertyChanged("Caption");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool ColorByValue {
            get {
                return this.colorByValueField;
            }
            set {
                this.colorByValueField = value;
                this.RaisePropertyChanged("ColorByValue");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorByValueSpecified {
            get {
                return this.colorByValueFieldSpecified;
            }
            set {
                this.colorByValueFieldSpecified = value;
                this.RaisePropertyChanged("ColorByValueSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EColorRangeType ColorRangeType {
            get {
                return this.colorRangeTypeField;
            }
            set {
                this.colorRangeTypeField = value;
                this.RaisePropertyChanged("ColorRangeType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorRangeTypeSpecified {
            get {
                return this.colorRangeTypeFieldSpecified;
            }
            set {
                this.colorRangeTypeFieldSpecified = value;
                this.RaisePropertyChanged("ColorRangeTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public EColorType ColorType {
            get {
                return this.colorTypeField;
            }
            set {
                this.colorTypeField = value;
                this.RaisePropertyChanged("ColorType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColorTypeSpecified {
            get {
                return this.colorTypeFieldSpecified;
            }
            set {
                this.colorTypeFieldSpecified = value;
                this.RaisePropertyChanged("ColorTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string ColorsName {
            get {
                return this.colorsNameField;
            }
            set {
                this.colorsNameField = value;
                this.RaisePropertyChanged("ColorsName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int ColumnWidth {
            get {
                return this.columnWidthField;
            }
            set {
                this.columnWidthField = value;
                this.RaisePropertyChanged("ColumnWidth");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnWidthSpecified {
            get {
                return this.columnWidthFieldSpecified;
            }
            set {
                this.columnWidthFieldSpecified = value;
                this.RaisePropertyChanged("ColumnWidthSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool CustomCaption {
            get {
                return this.customCaptionField;
            }
            set {
                this.customCaptionField = value;
                this.RaisePropertyChanged("CustomCaption");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CustomCaptionSpecified {
            get {
                return this.customCaptionFieldSpecified;
            }
            set {
                this.customCaptionFieldSpecified = value;
                this.RaisePropertyChanged("CustomCaptionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string CustomColor {
            get {
                return this.customColorField;
            }
            set {
                this.customColorField = value;
                this.RaisePropertyChanged("CustomColor");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool FixedWidth {
            get {
                return this.fixedWidthField;
            }
            set {
                this.fixedWidthField = value;
                this.RaisePropertyChanged("FixedWidth");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FixedWidthSpecified {
            get {
                return this.fixedWidthFieldSpecified;
            }
            set {
                this.fixedWidthFieldSpecified = value;
                this.RaisePropertyChanged("FixedWidthSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string FormatName {
            get {
                return this.formatNameField;
            }
            set {
                this.formatNameField = value;
                this.RaisePropertyChanged("FormatName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string HeaderHoverStyleName {
            get {
                return this.headerHoverStyleNameField;
            }
            set {
                this.headerHoverStyleNameField = value;
                this.RaisePropertyChanged("HeaderHoverStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string HeaderTextStyleName {
            get {
                return this.headerTextStyleNameField;
            }
            set {
                this.headerTextStyleNameField = value;
                this.RaisePropertyChanged("HeaderTextStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public SeriesLabelSettings LabelSettings {
            get {
                return this.labelSettingsField;
            }
            set {
                this.labelSettingsField = value;
                this.RaisePropertyChanged("LabelSettings");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public int MaxNumberOfCharacters {
            get {
                return this.maxNumberOfCharactersField;
            }
            set {
                this.maxNumberOfCharactersField = value;
                this.RaisePropertyChanged("MaxNumberOfCharacters");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxNumberOfCharactersSpecified {
            get {
                return this.maxNumberOfCharactersFieldSpecified;
            }
            set {
                this.maxNumberOfCharactersFieldSpecified = value;
                this.RaisePropertyChanged("MaxNumberOfCharactersSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public SeriesView SeriesView {
            get {
                return this.seriesViewField;
            }
            set {
                this.seriesViewField = value;
                this.RaisePropertyChanged("SeriesView");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string TextStyleName {
            get {
                return this.textStyleNameField;
            }
            set {
                this.textStyleNameField = value;
                this.RaisePropertyChanged("TextStyleName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool UseCustomFormat {
            get {
                return this.useCustomFormatField;
            }
            set {
                this.useCustomFormatField = value;
                this.RaisePropertyChanged("UseCustomFormat");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseCustomFormatSpecified {
            get {
                return this.useCustomFormatFieldSpecified;
            }
            set {
                this.useCustomFormatFieldSpecified = value;
                this.RaisePropertyChanged("UseCustomFormatSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool UseDataAlignForHeader {
            get {
                return this.useDataAlignForHeaderField;
            }
            set {
                this.useDataAlignForHeaderField = value;
                this.RaisePropertyChanged("UseDataAlignForHeader");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseDataAlignForHeaderSpecified {
            get {
                return this.useDataAlignForHeaderFieldSpecified;
            }
            set {
                this.useDataAlignForHeaderFieldSpecified = value;
                this.RaisePropertyChanged("UseDataAlignForHeaderSpecified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SeriesLabelSettings))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appearance" +
        "s")]
    public partial class LabelSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string labelFormatNameField;
        
        private string labelStyleField;
        
        private bool showLabelsField;
        
        private bool showLabelsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string LabelFormatName {
            get {
                return this.labelFormatNameField;
            }
            set {
                this.labelFormatNameField = value;
                this.RaisePropertyChanged("LabelFormatName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string LabelStyle {
            get {
                return this.labelStyleField;
            }
            set {
                this.labelStyleField = value;
                this.RaisePropertyChanged("LabelStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool ShowLabels {
            get {
                return this.showLabelsField;
            }
            set {
                this.showLabelsField = value;
                this.RaisePropertyChanged("ShowLabels");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowLabelsSpecified {
            get {
                return this.showLabelsFieldSpecified;
            }
            set {
                this.showLabelsFieldSpecified = value;
                this.RaisePropertyChanged("ShowLabelsSpecified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SeriesView))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartView))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Extended" +
        "Chart")]
    public partial class BaseSeriesView : object, System.ComponentModel.INotifyPropertyChanged {
        
        private ELabelDisplayMode labelDisplayModeField;
        
        private bool labelDisplayModeFieldSpecified;
        
        private bool showPointMarksField;
        
        private bool showPointMarksFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ELabelDisplayMode LabelDisplayMode {
            get {
                return this.labelDisplayModeField;
            }
            set {
                this.labelDisplayModeField = value;
                this.RaisePropertyChanged("LabelDisplayMode");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LabelDisplayModeSpecified {
            get {
                return this.labelDisplayModeFieldSpecified;
            }
            set {
                this.labelDisplayModeFieldSpecified = value;
                this.RaisePropertyChanged("LabelDisplayModeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool ShowPointMarks {
            get {
                return this.showPointMarksField;
            }
            set {
                this.showPointMarksField = value;
                this.RaisePropertyChanged("ShowPointMarks");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowPointMarksSpecified {
            get {
                return this.showPointMarksFieldSpecified;
            }
            set {
                this.showPointMarksFieldSpecified = value;
                this.RaisePropertyChanged("ShowPointMarksSpecified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
