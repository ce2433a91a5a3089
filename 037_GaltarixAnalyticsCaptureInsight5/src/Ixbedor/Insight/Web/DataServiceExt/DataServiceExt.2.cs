namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
using System.Xml.Serialization;


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(TrellisChart))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessTrellisChart))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(FileUploaderComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(LanguageSelectionComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterDriver))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(EntityDriver))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(SimpleActionComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(LabelComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ButtonComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ImageComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ViewHolder))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(Component))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(AggregationDriver))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessControlComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(PeriodDriverComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchPanel))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(MapPinComponent))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(MapComponent))]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="DataServiceNamespace")]
public class BaseComponent : object, System.ComponentModel.INotifyPropertyChanged {
    
    private string[] affectedDriverGroupsField;
    
    private BaseComponentAppearance[] appearancesField;
    
    private string descriptionField;
    
    private string idField;
    
    private bool loadingFromServerField;
    
    private bool loadingFromServerFieldSpecified;
    
    private string nameField;
    
    private int originalComponentTypeIndexField;
    
    private bool originalComponentTypeIndexFieldSpecified;
    
    private int refreshIntervalField;
    
    private bool refreshIntervalFieldSpecified;
    
    private bool visibleField;
    
    private bool visibleFieldSpecified;
    
    private string id1Field;
    
    private string refField;
    
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
    public string[] AffectedDriverGroups {
        get {
            return this.affectedDriverGroupsField;
        }
        set {
            this.affectedDriverGroupsField = value;
            this.RaisePropertyChanged("AffectedDriverGroups");
        }
    }
    
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
    public BaseComponentAppearance[] Appearances {
        get {
            return this.appearancesField;
        }
        set {
            this.appearancesField = value;
            this.RaisePropertyChanged("Appearances");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
            this.RaisePropertyChanged("Description");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=3)]
    public string Id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
            this.RaisePropertyChanged("Id");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=4)]
    public bool LoadingFromServer {
        get {
            return this.loadingFromServerField;
        }
        set {
            this.loadingFromServerField = value;
            this.RaisePropertyChanged("LoadingFromServer");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LoadingFromServerSpecified {
        get {
            return this.loadingFromServerFieldSpecified;
        }
        set {
            this.loadingFromServerFieldSpecified = value;
            this.RaisePropertyChanged("LoadingFromServerSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
            this.RaisePropertyChanged("Name");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=6)]
    public int OriginalComponentTypeIndex {
        get {
            return this.originalComponentTypeIndexField;
        }
        set {
            this.originalComponentTypeIndexField = value;
            this.RaisePropertyChanged("OriginalComponentTypeIndex");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool OriginalComponentTypeIndexSpecified {
        get {
            return this.originalComponentTypeIndexFieldSpecified;
        }
        set {
            this.originalComponentTypeIndexFieldSpecified = value;
            this.RaisePropertyChanged("OriginalComponentTypeIndexSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=7)]
    public int RefreshInterval {
        get {
            return this.refreshIntervalField;
        }
        set {
            this.refreshIntervalField = value;
            this.RaisePropertyChanged("RefreshInterval");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool RefreshIntervalSpecified {
        get {
            return this.refreshIntervalFieldSpecified;
        }
        set {
            this.refreshIntervalFieldSpecified = value;
            this.RaisePropertyChanged("RefreshIntervalSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=8)]
    public bool Visible {
        get {
            return this.visibleField;
        }
        set {
            this.visibleField = value;
            this.RaisePropertyChanged("Visible");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool VisibleSpecified {
        get {
            return this.visibleFieldSpecified;
        }
        set {
            this.visibleFieldSpecified = value;
            this.RaisePropertyChanged("VisibleSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute("Id", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/2003/10/Serialization/", DataType="ID")]
    public string Id1 {
        get {
            return this.id1Field;
        }
        set {
            this.id1Field = value;
            this.RaisePropertyChanged("Id1");
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/2003/10/Serialization/", DataType="IDREF")]
    public string Ref {
        get {
            return this.refField;
        }
        set {
            this.refField = value;
            this.RaisePropertyChanged("Ref");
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
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.Components.Process")]
public class SwimlaneConfiguration : object, System.ComponentModel.INotifyPropertyChanged {
    
    private bool collapsePathsField;
    
    private bool collapsePathsFieldSpecified;
    
    private bool hidePathsWithSmallInstancesCountField;
    
    private bool hidePathsWithSmallInstancesCountFieldSpecified;
    
    private int maxPathsCountField;
    
    private bool maxPathsCountFieldSpecified;
    
    private int minInstancesCountField;
    
    private bool minInstancesCountFieldSpecified;
    
    private bool showOnlyFirstMaxPathsCountField;
    
    private bool showOnlyFirstMaxPathsCountFieldSpecified;
    
    private bool showPathInstancesPercentField;
    
    private bool showPathInstancesPercentFieldSpecified;
    
    private bool showRepetitionsNumberField;
    
    private bool showRepetitionsNumberFieldSpecified;
    
    private bool showStepInstancesCountField;
    
    private bool showStepInstancesCountFieldSpecified;
    
    private int[] stepsFilterField;
    
    private int[] stepsPatternFilterField;
    
    [System.Xml.Serialization.XmlElementAttribute(Order=0)]
    public bool CollapsePaths {
        get {
            return this.collapsePathsField;
        }
        set {
            this.collapsePathsField = value;
            this.RaisePropertyChanged("CollapsePaths");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CollapsePathsSpecified {
        get {
            return this.collapsePathsFieldSpecified;
        }
        set {
            this.collapsePathsFieldSpecified = value;
            this.RaisePropertyChanged("CollapsePathsSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=1)]
    public bool HidePathsWithSmallInstancesCount {
        get {
            return this.hidePathsWithSmallInstancesCountField;
        }
        set {
            this.hidePathsWithSmallInstancesCountField = value;
            this.RaisePropertyChanged("HidePathsWithSmallInstancesCount");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HidePathsWithSmallInstancesCountSpecified {
        get {
            return this.hidePathsWithSmallInstancesCountFieldSpecified;
        }
        set {
            this.hidePathsWithSmallInstancesCountFieldSpecified = value;
            this.RaisePropertyChanged("HidePathsWithSmallInstancesCountSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=2)]
    public int MaxPathsCount {
        get {
            return this.maxPathsCountField;
        }
        set {
            this.maxPathsCountField = value;
            this.RaisePropertyChanged("MaxPathsCount");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxPathsCountSpecified {
        get {
            return this.maxPathsCountFieldSpecified;
        }
        set {
            this.maxPathsCountFieldSpecified = value;
            this.RaisePropertyChanged("MaxPathsCountSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=3)]
    public int MinInstancesCount {
        get {
            return this.minInstancesCountField;
        }
        set {
            this.minInstancesCountField = value;
            this.RaisePropertyChanged("MinInstancesCount");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MinInstancesCountSpecified {
        get {
            return this.minInstancesCountFieldSpecified;
        }
        set {
            this.minInstancesCountFieldSpecified = value;
            this.RaisePropertyChanged("MinInstancesCountSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=4)]
    public bool ShowOnlyFirstMaxPathsCount {
        get {
            return this.showOnlyFirstMaxPathsCountField;
        }
        set {
            this.showOnlyFirstMaxPathsCountField = value;
            this.RaisePropertyChanged("ShowOnlyFirstMaxPathsCount");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ShowOnlyFirstMaxPathsCountSpecified {
        get {
            return this.showOnlyFirstMaxPathsCountFieldSpecified;
        }
        set {
            this.showOnlyFirstMaxPathsCountFieldSpecified = value;
            this.RaisePropertyChanged("ShowOnlyFirstMaxPathsCountSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=5)]
    public bool ShowPathInstancesPercent {
        get {
            return this.showPathInstancesPercentField;
        }
        set {
            this.showPathInstancesPercentField = value;
            this.RaisePropertyChanged("ShowPathInstancesPercent");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ShowPathInstancesPercentSpecified {
        get {
            return this.showPathInstancesPercentFieldSpecified;
        }
        set {
            this.showPathInstancesPercentFieldSpecified = value;
            this.RaisePropertyChanged("ShowPathInstancesPercentSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=6)]
    public bool ShowRepetitionsNumber {
        get {
            return this.showRepetitionsNumberField;
        }
        set {
            this.showRepetitionsNumberField = value;
            this.RaisePropertyChanged("ShowRepetitionsNumber");
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ShowRepetitionsNumberSpecified {
        get {
            return this.showRepetitionsNumberFieldSpecified;
        }
        set {
            this.showRepetitionsNumberFieldSpecified = value;
            this.RaisePropertyChanged("ShowRepetitionsNumberSpecified");
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=7)]
    public bool ShowStepInstancesCount {
        get {
            return this.showStepInstancesCountField;
        }
        set {
            this.showStepInstancesCountField = value;
            this.RaisePropertyChanged("ShowStepInstancesCount");
        }
    }
    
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
    
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
    public int[] StepsFilter {
        get {
            return this.stepsFilterField;
        }
        set {
            this.stepsFilterField = value;
            this.RaisePropertyChanged("StepsFilter");
        }
    }
    
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=9)]
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
    public int[] StepsPatternFilter {
        get {
            return this.stepsPatternFilterField;
        }
        set {
            this.stepsPatternFilterField = value;
            this.RaisePropertyChanged("StepsPatternFilter");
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
