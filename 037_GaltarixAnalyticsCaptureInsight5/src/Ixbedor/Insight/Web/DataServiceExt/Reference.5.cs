namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    public partial class AggregationDriverAppearance : DriverAppearance {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    public partial class EntityDriverAppearance : DriverAppearance {
        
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    public partial class ViewHolderAppearance : BaseComponentAppearance {
        
        private bool disableHorizontalScrollField;
        
        private bool disableHorizontalScrollFieldSpecified;
        
        private bool disableVerticalScrollField;
        
        private bool disableVerticalScrollFieldSpecified;
        
        private bool enableSlidingField;
        
        private bool enableSlidingFieldSpecified;
        
        private bool repeatSlideshowField;
        
        private bool repeatSlideshowFieldSpecified;
        
        private int slideShowViewTimeoutField;
        
        private bool slideShowViewTimeoutFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool DisableHorizontalScroll {
            get {
                return this.disableHorizontalScrollField;
            }
            set {
                this.disableHorizontalScrollField = value;
                this.RaisePropertyChanged("DisableHorizontalScroll");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableHorizontalScrollSpecified {
            get {
                return this.disableHorizontalScrollFieldSpecified;
            }
            set {
                this.disableHorizontalScrollFieldSpecified = value;
                this.RaisePropertyChanged("DisableHorizontalScrollSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool DisableVerticalScroll {
            get {
                return this.disableVerticalScrollField;
            }
            set {
                this.disableVerticalScrollField = value;
                this.RaisePropertyChanged("DisableVerticalScroll");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableVerticalScrollSpecified {
            get {
                return this.disableVerticalScrollFieldSpecified;
            }
            set {
                this.disableVerticalScrollFieldSpecified = value;
                this.RaisePropertyChanged("DisableVerticalScrollSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool EnableSliding {
            get {
                return this.enableSlidingField;
            }
            set {
                this.enableSlidingField = value;
                this.RaisePropertyChanged("EnableSliding");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableSlidingSpecified {
            get {
                return this.enableSlidingFieldSpecified;
            }
            set {
                this.enableSlidingFieldSpecified = value;
                this.RaisePropertyChanged("EnableSlidingSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool RepeatSlideshow {
            get {
                return this.repeatSlideshowField;
            }
            set {
                this.repeatSlideshowField = value;
                this.RaisePropertyChanged("RepeatSlideshow");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepeatSlideshowSpecified {
            get {
                return this.repeatSlideshowFieldSpecified;
            }
            set {
                this.repeatSlideshowFieldSpecified = value;
                this.RaisePropertyChanged("RepeatSlideshowSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int SlideShowViewTimeout {
            get {
                return this.slideShowViewTimeoutField;
            }
            set {
                this.slideShowViewTimeoutField = value;
                this.RaisePropertyChanged("SlideShowViewTimeout");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SlideShowViewTimeoutSpecified {
            get {
                return this.slideShowViewTimeoutFieldSpecified;
            }
            set {
                this.slideShowViewTimeoutFieldSpecified = value;
                this.RaisePropertyChanged("SlideShowViewTimeoutSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    public partial class ButtonAppearance : BaseComponentAppearance {
        
        private string contentField;
        
        private string hoverStyleNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
                this.RaisePropertyChanged("Content");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string HoverStyleName {
            get {
                return this.hoverStyleNameField;
            }
            set {
                this.hoverStyleNameField = value;
                this.RaisePropertyChanged("HoverStyleName");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    public partial class ImageAppearance : BaseComponentAppearance {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    public partial class LabelAppearance : BaseComponentAppearance {
        
        private bool applyComponentStyleField;
        
        private bool applyComponentStyleFieldSpecified;
        
        private string hoverTextStyleField;
        
        private EStyleElement styleElementField;
        
        private bool styleElementFieldSpecified;
        
        private string textStyleNameField;
        
        private bool useDefaultTextStyleField;
        
        private bool useDefaultTextStyleFieldSpecified;
        
        private EVerticalAlign verticalAlignField;
        
        private bool verticalAlignFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool ApplyComponentStyle {
            get {
                return this.applyComponentStyleField;
            }
            set {
                this.applyComponentStyleField = value;
                this.RaisePropertyChanged("ApplyComponentStyle");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ApplyComponentStyleSpecified {
            get {
                return this.applyComponentStyleFieldSpecified;
            }
            set {
                this.applyComponentStyleFieldSpecified = value;
                this.RaisePropertyChanged("ApplyComponentStyleSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string HoverTextStyle {
            get {
                return this.hoverTextStyleField;
            }
            set {
                this.hoverTextStyleField = value;
                this.RaisePropertyChanged("HoverTextStyle");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public EStyleElement StyleElement {
            get {
                return this.styleElementField;
            }
            set {
                this.styleElementField = value;
                this.RaisePropertyChanged("StyleElement");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StyleElementSpecified {
            get {
                return this.styleElementFieldSpecified;
            }
            set {
                this.styleElementFieldSpecified = value;
                this.RaisePropertyChanged("StyleElementSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string TextStyleName {
            get {
                return this.textStyleNameField;
            }
            set {
                this.textStyleNameField = value;
                this.RaisePropertyChanged("TextStyleName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool UseDefaultTextStyle {
            get {
                return this.useDefaultTextStyleField;
            }
            set {
                this.useDefaultTextStyleField = value;
                this.RaisePropertyChanged("UseDefaultTextStyle");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseDefaultTextStyleSpecified {
            get {
                return this.useDefaultTextStyleFieldSpecified;
            }
            set {
                this.useDefaultTextStyleFieldSpecified = value;
                this.RaisePropertyChanged("UseDefaultTextStyleSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public EVerticalAlign VerticalAlign {
            get {
                return this.verticalAlignField;
            }
            set {
                this.verticalAlignField = value;
                this.RaisePropertyChanged("VerticalAlign");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VerticalAlignSpecified {
            get {
                return this.verticalAlignFieldSpecified;
            }
            set {
                this.verticalAlignFieldSpecified = value;
                this.RaisePropertyChanged("VerticalAlignSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LinearGaugeAppearance))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DialGaugeAppearance))]
    public partial class GaugeAppearance : BaseComponentAppearance {
        
        private XAxis axisField;
        
        private bool isThresholdsDefineAxisField;
        
        private bool isThresholdsDefineAxisFieldSpecified;
        
        private int labelsCountField;
        
        private bool labelsCountFieldSpecified;
        
        private bool showGaugeBackgroundField;
        
        private bool showGaugeBackgroundFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public XAxis Axis {
            get {
                return this.axisField;
            }
            set {
                this.axisField = value;
                this.RaisePropertyChanged("Axis");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsThresholdsDefineAxis {
            get {
                return this.isThresholdsDefineAxisField;
            }
            set {
                this.isThresholdsDefineAxisField = value;
                this.RaisePropertyChanged("IsThresholdsDefineAxis");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsThresholdsDefineAxisSpecified {
            get {
                return this.isThresholdsDefineAxisFieldSpecified;
            }
            set {
                this.isThresholdsDefineAxisFieldSpecified = value;
                this.RaisePropertyChanged("IsThresholdsDefineAxisSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int LabelsCount {
            get {
                return this.labelsCountField;
            }
            set {
                this.labelsCountField = value;
                this.RaisePropertyChanged("LabelsCount");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LabelsCountSpecified {
            get {
                return this.labelsCountFieldSpecified;
            }
            set {
                this.labelsCountFieldSpecified = value;
                this.RaisePropertyChanged("LabelsCountSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool ShowGaugeBackground {
            get {
                return this.showGaugeBackgroundField;
            }
            set {
                this.showGaugeBackgroundField = value;
                this.RaisePropertyChanged("ShowGaugeBackground");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowGaugeBackgroundSpecified {
            get {
                return this.showGaugeBackgroundFieldSpecified;
            }
            set {
                this.showGaugeBackgroundFieldSpecified = value;
                this.RaisePropertyChanged("ShowGaugeBackgroundSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances.Chart")]
    public partial class XAxis : AxisBase {
        
        private int visibleDataPointsField;
        
        private bool visibleDataPointsFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int VisibleDataPoints {
            get {
                return this.visibleDataPointsField;
            }
            set {
                this.visibleDataPointsField = value;
                this.RaisePropertyChanged("VisibleDataPoints");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VisibleDataPointsSpecified {
            get {
                return this.visibleDataPointsFieldSpecified;
            }
            set {
                this.visibleDataPointsFieldSpecified = value;
                this.RaisePropertyChanged("VisibleDataPointsSpecified");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Appear" +
        "ances.Chart")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(YPolarAxis))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScatterYAxis))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParetoYAxis))]
    public partial class YAxis : AxisBase {
        
        private bool isInverseField;
        
        private bool isInverseFieldSpecified;
        
        private bool isLogarithmicField;
        
        private bool isLogarithmicFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool IsInverse {
            get {
                return this.isInverseField;
            }
            set {
                this.isInverseField = value;
                this.RaisePropertyChanged("IsInverse");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsInverseSpecified {
            get {
                return this.isInverseFieldSpecified;
            }
            set {
                this.isInverseFieldSpecified = value;
                this.RaisePropertyChanged("IsInverseSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsLogarithmic {
            get {
                return this.isLogarithmicField;
            }
            set {
                this.isLogarithmicField = value;
                this.RaisePropertyChanged("IsLogarithmic");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLogarithmicSpecified {
            get {
                return this.isLogarithmicFieldSpecified;
            }
            set {
                this.isLogarithmicFieldSpecified = value;
                this.RaisePropertyChanged("IsLogarithmicSpecified");
            }
        }
    }
}
