namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MetricDimensionItem))]
    public class DimensionItem : object, System.ComponentModel.INotifyPropertyChanged {
        private bool categoryFieldField;

        private bool categoryFieldFieldSpecified;

        private EBinaryConverterer converterField;

        private bool converterFieldSpecified;

        private string dBNameField;

        private bool displayFieldField;

        private bool displayFieldFieldSpecified;

        private string displayNameField;

        private InsightObjectReferenceOfFilterVV0nBBdb filterField;

        private bool htmlEncodeField;

        private bool htmlEncodeFieldSpecified;

        private string idField;

        private bool indexFieldField;

        private bool indexFieldFieldSpecified;

        private bool isEditableField;

        private bool isEditableFieldSpecified;

        private bool keyFieldField;

        private bool keyFieldFieldSpecified;

        private int lengthField;

        private bool lengthFieldSpecified;

        private bool overwriteFieldField;

        private bool overwriteFieldFieldSpecified;

        private ProcessPropertyReference[] processPropertiesField;

        private DimensionPurpose purposeField;

        private bool purposeFieldSpecified;

        private InsightObjectReferenceOfFormatVV0nBBdb resultFormatField;

        private bool separateDateRangeByOverwriteDimensionField;

        private bool separateDateRangeByOverwriteDimensionFieldSpecified;

        private bool templateParameterField;

        private bool templateParameterFieldSpecified;

        private DocumentReferenceOfTranslationTablewqKHTvmF translationTableField;

        private ETypeKind typeField;

        private bool typeFieldSpecified;

        private bool uRLFieldField;

        private bool uRLFieldFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool CategoryField {
            get {
                return this.categoryFieldField;
            }
            set {
                this.categoryFieldField = value;
                this.RaisePropertyChanged("CategoryField");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CategoryFieldSpecified {
            get {
                return this.categoryFieldFieldSpecified;
            }
            set {
                this.categoryFieldFieldSpecified = value;
                this.RaisePropertyChanged("CategoryFieldSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public EBinaryConverterer Converter {
            get {
                return this.converterField;
            }
            set {
                this.converterField = value;
                this.RaisePropertyChanged("Converter");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConverterSpecified {
            get {
                return this.converterFieldSpecified;
            }
            set {
                this.converterFieldSpecified = value;
                this.RaisePropertyChanged("ConverterSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string DBName {
            get {
                return this.dBNameField;
            }
            set {
                this.dBNameField = value;
                this.RaisePropertyChanged("DBName");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool DisplayField {
            get {
                return this.displayFieldField;
            }
            set {
                this.displayFieldField = value;
                this.RaisePropertyChanged("DisplayField");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisplayFieldSpecified {
            get {
                return this.displayFieldFieldSpecified;
            }
            set {
                this.displayFieldFieldSpecified = value;
                this.RaisePropertyChanged("DisplayFieldSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
                this.RaisePropertyChanged("DisplayName");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public InsightObjectReferenceOfFilterVV0nBBdb Filter {
            get {
                return this.filterField;
            }
            set {
                this.filterField = value;
                this.RaisePropertyChanged("Filter");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool HtmlEncode {
            get {
                return this.htmlEncodeField;
            }
            set {
                this.htmlEncodeField = value;
                this.RaisePropertyChanged("HtmlEncode");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HtmlEncodeSpecified {
            get {
                return this.htmlEncodeFieldSpecified;
            }
            set {
                this.htmlEncodeFieldSpecified = value;
                this.RaisePropertyChanged("HtmlEncodeSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool IndexField {
            get {
                return this.indexFieldField;
            }
            set {
                this.indexFieldField = value;
                this.RaisePropertyChanged("IndexField");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IndexFieldSpecified {
            get {
                return this.indexFieldFieldSpecified;
            }
            set {
                this.indexFieldFieldSpecified = value;
                this.RaisePropertyChanged("IndexFieldSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool IsEditable {
            get {
                return this.isEditableField;
            }
            set {
                this.isEditableField = value;
                this.RaisePropertyChanged("IsEditable");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsEditableSpecified {
            get {
                return this.isEditableFieldSpecified;
            }
            set {
                this.isEditableFieldSpecified = value;
                this.RaisePropertyChanged("IsEditableSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool KeyField {
            get {
                return this.keyFieldField;
            }
            set {
                this.keyFieldField = value;
                this.RaisePropertyChanged("KeyField");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyFieldSpecified {
            get {
                return this.keyFieldFieldSpecified;
            }
            set {
                this.keyFieldFieldSpecified = value;
                this.RaisePropertyChanged("KeyFieldSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public int Length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
                this.RaisePropertyChanged("Length");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LengthSpecified {
            get {
                return this.lengthFieldSpecified;
            }
            set {
                this.lengthFieldSpecified = value;
                this.RaisePropertyChanged("LengthSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool OverwriteField {
            get {
                return this.overwriteFieldField;
            }
            set {
                this.overwriteFieldField = value;
                this.RaisePropertyChanged("OverwriteField");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverwriteFieldSpecified {
            get {
                return this.overwriteFieldFieldSpecified;
            }
            set {
                this.overwriteFieldFieldSpecified = value;
                this.RaisePropertyChanged("OverwriteFieldSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=13)]
        public ProcessPropertyReference[] ProcessProperties {
            get {
                return this.processPropertiesField;
            }
            set {
                this.processPropertiesField = value;
                this.RaisePropertyChanged("ProcessProperties");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public DimensionPurpose Purpose {
            get {
                return this.purposeField;
            }
            set {
                this.purposeField = value;
                this.RaisePropertyChanged("Purpose");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PurposeSpecified {
            get {
                return this.purposeFieldSpecified;
            }
            set {
                this.purposeFieldSpecified = value;
                this.RaisePropertyChanged("PurposeSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public InsightObjectReferenceOfFormatVV0nBBdb ResultFormat {
            get {
                return this.resultFormatField;
            }
            set {
                this.resultFormatField = value;
                this.RaisePropertyChanged("ResultFormat");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool SeparateDateRangeByOverwriteDimension {
            get {
                return this.separateDateRangeByOverwriteDimensionField;
            }
            set {
                this.separateDateRangeByOverwriteDimensionField = value;
                this.RaisePropertyChanged("SeparateDateRangeByOverwriteDimension");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SeparateDateRangeByOverwriteDimensionSpecified {
            get {
                return this.separateDateRangeByOverwriteDimensionFieldSpecified;
            }
            set {
                this.separateDateRangeByOverwriteDimensionFieldSpecified = value;
                this.RaisePropertyChanged("SeparateDateRangeByOverwriteDimensionSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool TemplateParameter {
            get {
                return this.templateParameterField;
            }
            set {
                this.templateParameterField = value;
                this.RaisePropertyChanged("TemplateParameter");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TemplateParameterSpecified {
            get {
                return this.templateParameterFieldSpecified;
            }
            set {
                this.templateParameterFieldSpecified = value;
                this.RaisePropertyChanged("TemplateParameterSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public DocumentReferenceOfTranslationTablewqKHTvmF TranslationTable {
            get {
                return this.translationTableField;
            }
            set {
                this.translationTableField = value;
                this.RaisePropertyChanged("TranslationTable");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public ETypeKind Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
                this.RaisePropertyChanged("Type");
            }
        }

        /// <remarks/>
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

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public bool URLField {
            get {
                return this.uRLFieldField;
            }
            set {
                this.uRLFieldField = value;
                this.RaisePropertyChanged("URLField");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool URLFieldSpecified {
            get {
                return this.uRLFieldFieldSpecified;
            }
            set {
                this.uRLFieldFieldSpecified = value;
                this.RaisePropertyChanged("URLFieldSpecified");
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
