namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessStepChartAppearance))]
    public partial class ProcessChartAppearance : BaseProcessAppearance {
        
        private string countFormatNameField;
        
        private bool disableSubProcessesField;

        private bool disableSubProcessesFieldSpecified;

        private bool displayMetricValuesField;

        private bool displayMetricValuesFieldSpecified;

        private string exceptionTransitionStyleField;

        private string exceptionTransitionsCountStyleField;

        private string finishStepBorderStyleField;

        private string finishStepTextStyleField;

        private int labelPositionField;

        private bool labelPositionFieldSpecified;

        private int maxThicknessField;

        private bool maxThicknessFieldSpecified;

        private ProcessAction[] processActionsField;

        private double scaleField;

        private bool scaleFieldSpecified;

        private string selectedStepBorderStyleField;

        private string selectedTransitionStyleField;

        private string selectedTransitionsCountStyleField;

        private bool showStepInstancesCountField;

        private bool showStepInstancesCountFieldSpecified;

        private bool showTransitionLabelsField;

        private bool showTransitionLabelsFieldSpecified;

        private string startStepBorderStyleField;

        private string startStepTextStyleField;

        private string stepBorderStyleField;

        private string stepInstancesCountStyleField;

        private string stepTextStyleField;

        private ETimeType timeTypeField;

        private bool timeTypeFieldSpecified;

        private ETransitionTimeData[] tooltipTimeDataItemsField;

        private string transitionStyleField;

        private ETransitionTimeData transitionTimeDataField;

        private bool transitionTimeDataFieldSpecified;

        private string transitionsCountStyleField;

        private string transitionsTimeStyleField;

        private bool useLineThicknessField;

        private bool useLineThicknessFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string CountFormatName {
            get {
                return this.countFormatNameField;
            }
            set {
                this.countFormatNameField = value;
                this.RaisePropertyChanged("CountFormatName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool DisableSubProcesses {
            get {
                return this.disableSubProcessesField;
            }
            set {
                this.disableSubProcessesField = value;
                this.RaisePropertyChanged("DisableSubProcesses");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableSubProcessesSpecified {
            get {
                return this.disableSubProcessesFieldSpecified;
            }
            set {
                this.disableSubProcessesFieldSpecified = value;
                this.RaisePropertyChanged("DisableSubProcessesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool DisplayMetricValues {
            get {
                return this.displayMetricValuesField;
            }
            set {
                this.displayMetricValuesField = value;
                this.RaisePropertyChanged("DisplayMetricValues");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisplayMetricValuesSpecified {
            get {
                return this.displayMetricValuesFieldSpecified;
            }
            set {
                this.displayMetricValuesFieldSpecified = value;
                this.RaisePropertyChanged("DisplayMetricValuesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string ExceptionTransitionStyle {
            get {
                return this.exceptionTransitionStyleField;
            }
            set {
                this.exceptionTransitionStyleField = value;
                this.RaisePropertyChanged("ExceptionTransitionStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string ExceptionTransitionsCountStyle {
            get {
                return this.exceptionTransitionsCountStyleField;
            }
            set {
                this.exceptionTransitionsCountStyleField = value;
                this.RaisePropertyChanged("ExceptionTransitionsCountStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string FinishStepBorderStyle {
            get {
                return this.finishStepBorderStyleField;
            }
            set {
                this.finishStepBorderStyleField = value;
                this.RaisePropertyChanged("FinishStepBorderStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string FinishStepTextStyle {
            get {
                return this.finishStepTextStyleField;
            }
            set {
                this.finishStepTextStyleField = value;
                this.RaisePropertyChanged("FinishStepTextStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public int LabelPosition {
            get {
                return this.labelPositionField;
            }
            set {
                this.labelPositionField = value;
                this.RaisePropertyChanged("LabelPosition");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LabelPositionSpecified {
            get {
                return this.labelPositionFieldSpecified;
            }
            set {
                this.labelPositionFieldSpecified = value;
                this.RaisePropertyChanged("LabelPositionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int MaxThickness {
            get {
                return this.maxThicknessField;
            }
            set {
                this.maxThicknessField = value;
                this.RaisePropertyChanged("MaxThickness");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxThicknessSpecified {
            get {
                return this.maxThicknessFieldSpecified;
            }
            set {
                this.maxThicknessFieldSpecified = value;
                this.RaisePropertyChanged("MaxThicknessSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=9)]
        public ProcessAction[] ProcessActions {
            get {
                return this.processActionsField;
            }
            set {
                this.processActionsField = value;
                this.RaisePropertyChanged("ProcessActions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public double Scale {
            get {
                return this.scaleField;
            }
            set {
                this.scaleField = value;
                this.RaisePropertyChanged("Scale");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScaleSpecified {
            get {
                return this.scaleFieldSpecified;
            }
            set {
                this.scaleFieldSpecified = value;
                this.RaisePropertyChanged("ScaleSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string SelectedStepBorderStyle {
            get {
                return this.selectedStepBorderStyleField;
            }
            set {
                this.selectedStepBorderStyleField = value;
                this.RaisePropertyChanged("SelectedStepBorderStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string SelectedTransitionStyle {
            get {
                return this.selectedTransitionStyleField;
            }
            set {
                this.selectedTransitionStyleField = value;
                this.RaisePropertyChanged("SelectedTransitionStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string SelectedTransitionsCountStyle {
            get {
                return this.selectedTransitionsCountStyleField;
            }
            set {
                this.selectedTransitionsCountStyleField = value;
                this.RaisePropertyChanged("SelectedTransitionsCountStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool ShowStepInstancesCount {
            get {
                return this.showStepInstancesCountField;
            }
            set {
                this.showStepInstancesCountField = value;
                this.RaisePropertyChanged("ShowStepInstancesCount");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowStepInstancesCountSpecified {
            get {
                return this.showStepInstancesCountFieldSpecified;
            }
            set {
                this.showStepInstancesCountFieldSpecified = value;
                this.RaisePropertyChanged("ShowStepInstancesCountSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool ShowTransitionLabels {
            get {
                return this.showTransitionLabelsField;
            }
            set {
                this.showTransitionLabelsField = value;
                this.RaisePropertyChanged("ShowTransitionLabels");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowTransitionLabelsSpecified {
            get {
                return this.showTransitionLabelsFieldSpecified;
            }
            set {
                this.showTransitionLabelsFieldSpecified = value;
                this.RaisePropertyChanged("ShowTransitionLabelsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string StartStepBorderStyle {
            get {
                return this.startStepBorderStyleField;
            }
            set {
                this.startStepBorderStyleField = value;
                this.RaisePropertyChanged("StartStepBorderStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string StartStepTextStyle {
            get {
                return this.startStepTextStyleField;
            }
            set {
                this.startStepTextStyleField = value;
                this.RaisePropertyChanged("StartStepTextStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string StepBorderStyle {
            get {
                return this.stepBorderStyleField;
            }
            set {
                this.stepBorderStyleField = value;
                this.RaisePropertyChanged("StepBorderStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string StepInstancesCountStyle {
            get {
                return this.stepInstancesCountStyleField;
            }
            set {
                this.stepInstancesCountStyleField = value;
                this.RaisePropertyChanged("StepInstancesCountStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public string StepTextStyle {
            get {
                return this.stepTextStyleField;
            }
            set {
                this.stepTextStyleField = value;
                this.RaisePropertyChanged("StepTextStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=21)]
        public ETimeType TimeType {
            get {
                return this.timeTypeField;
            }
            set {
                this.timeTypeField = value;
                this.RaisePropertyChanged("TimeType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeTypeSpecified {
            get {
                return this.timeTypeFieldSpecified;
            }
            set {
                this.timeTypeFieldSpecified = value;
                this.RaisePropertyChanged("TimeTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=22)]
        public ETransitionTimeData[] TooltipTimeDataItems {
            get {
                return this.tooltipTimeDataItemsField;
            }
            set {
                this.tooltipTimeDataItemsField = value;
                this.RaisePropertyChanged("TooltipTimeDataItems");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=23)]
        public string TransitionStyle {
            get {
                return this.transitionStyleField;
            }
            set {
                this.transitionStyleField = value;
                this.RaisePropertyChanged("TransitionStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=24)]
        public ETransitionTimeData TransitionTimeData {
            get {
                return this.transitionTimeDataField;
            }
            set {
                this.transitionTimeDataField = value;
                this.RaisePropertyChanged("TransitionTimeData");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransitionTimeDataSpecified {
            get {
                return this.transitionTimeDataFieldSpecified;
            }
            set {
                this.transitionTimeDataFieldSpecified = value;
                this.RaisePropertyChanged("TransitionTimeDataSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=25)]
        public string TransitionsCountStyle {
            get {
                return this.transitionsCountStyleField;
            }
            set {
                this.transitionsCountStyleField = value;
                this.RaisePropertyChanged("TransitionsCountStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=26)]
        public string TransitionsTimeStyle {
            get {
                return this.transitionsTimeStyleField;
            }
            set {
                this.transitionsTimeStyleField = value;
                this.RaisePropertyChanged("TransitionsTimeStyle");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=27)]
        public bool UseLineThickness {
            get {
                return this.useLineThicknessField;
            }
            set {
                this.useLineThicknessField = value;
                this.RaisePropertyChanged("UseLineThickness");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseLineThicknessSpecified {
            get {
                return this.useLineThicknessFieldSpecified;
            }
            set {
                this.useLineThicknessFieldSpecified = value;
                this.RaisePropertyChanged("UseLineThicknessSpecified");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PopupGridActionSetting))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PopupViewActionSetting))]
    public partial class PopupActionSetting : ProcessActionSetting {
        
        private string titleField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
                this.RaisePropertyChanged("Title");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public partial class PopupViewActionSetting : PopupActionSetting {
        
        private string groupField;
        
        private string projectIdField;
        
        private string projectNameField;
        
        private string viewIdField;
        
        private string viewNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
                this.RaisePropertyChanged("Group");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ProjectId {
            get {
                return this.projectIdField;
            }
            set {
                this.projectIdField = value;
                this.RaisePropertyChanged("ProjectId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string ProjectName {
            get {
                return this.projectNameField;
            }
            set {
                this.projectNameField = value;
                this.RaisePropertyChanged("ProjectName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string ViewId {
            get {
                return this.viewIdField;
            }
            set {
                this.viewIdField = value;
                this.RaisePropertyChanged("ViewId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string ViewName {
            get {
                return this.viewNameField;
            }
            set {
                this.viewNameField = value;
                this.RaisePropertyChanged("ViewName");
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
    public partial class FilterActionSetting : ProcessActionSetting {
        
        private string groupField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
                this.RaisePropertyChanged("Group");
            }
        }
    }
}
