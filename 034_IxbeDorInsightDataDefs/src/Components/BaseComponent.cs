/*
 * Defines the serializable base for UI components: the attributes on the class register each
 * derived component type so XML and DataContract serializers can round-trip a BaseComponent
 * reference holding any of them, and IsReference keeps shared object references intact in
 * DataContract output. Identity rests entirely on Id, while sorting and display use Name. The
 * current appearance is picked out of the Appearances array by OriginalComponentTypeIndex. The
 * parent view supplies ParentId, which scopes the resolution of named filter groups. Virtual hooks
 * let subclasses report document references and adjust state around saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Instances as of this class are the UI controls that the application exposes 
    /// through its graphical user interface as properties, and provides a default 
    /// behavior.
    /// </summary>
    [XmlInclude(typeof(Component))]
    [XmlInclude(typeof(ViewComponent))]
    [XmlInclude(typeof(ViewHolder))]
    [XmlInclude(typeof(ImageComponent))]
    [XmlInclude(typeof(ButtonComponent))]
    [XmlInclude(typeof(LabelComponent))]
    [KnownType(typeof(Component))]
    [KnownType(typeof(ViewComponent))]
    [KnownType(typeof(ViewHolder))]
    [KnownType(typeof(ImageComponent))]
    [KnownType(typeof(ButtonComponent))]
    [KnownType(typeof(LabelComponent))]
    [KnownType(typeof(PeriodDriverComponent))]
    [KnownType(typeof(SearchPanel))]
    [KnownType(typeof(EntityDriver))]
    [KnownType(typeof(AggregationDriver))]
    [XmlInclude(typeof(PeriodDriverComponent))]
    [XmlInclude(typeof(SearchPanel))]
    [XmlInclude(typeof(EntityDriver))]
    [XmlInclude(typeof(AggregationDriver))]
    [KnownType(typeof(MenuComponent))]
    [XmlInclude(typeof(MenuComponent))]
    [KnownType(typeof(MapComponent))]
    [KnownType(typeof(MapPinComponent))]
    [XmlInclude(typeof(MapComponent))]
    [XmlInclude(typeof(MapPinComponent))]
    [KnownType(typeof(ParameterDriver))]
    [KnownType(typeof(ProcessComponent))]
    [XmlInclude(typeof(ParameterDriver))]
    [XmlInclude(typeof(ProcessComponent))]
    [KnownType(typeof(LanguageSelectionComponent))]
    [XmlInclude(typeof(LanguageSelectionComponent))]
    [KnownType(typeof(ProcessControlComponent))]
    [XmlInclude(typeof(ProcessControlComponent))]
    [DataContract(Name = "BaseComponent", Namespace = "DataServiceNamespace", IsReference = true)]
    [JsonIncludeType]
    public class BaseComponent : IComparable<BaseComponent>, IComparable
    {
        #region Fields

        private Guid _id;
        private string _name; 
        private string _description;
        private BaseComponentAppearance[] _appearances;
        // Selects which entry of _appearances the ComponentAppearance property reads and writes.
        private int _originalComponentTypeIndex;
        private bool _loadingFromServer;
        private BaseComponent _initialComponent;
        private bool _visible = true;
        // The setter does no validation, so any int, including zero or a negative value, is stored
        // as given.
        private int _refreshInterval = 300000; //ms /5 mins
        private ViewComponent _parentComponent;

        #endregion

        #region Properties

        [DataMember]
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        [DisplayName("Name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DisplayName("Refresh interval")]
        [DataMember]
        [CustomEditor(EPropertyGridEditorType.Int)]
        public int RefreshInterval
        {
            get { return _refreshInterval; }
            set { _refreshInterval = value; }
        }

        [DataMember]
        [Browsable(false)]
        public bool LoadingFromServer
        {
            get { return _loadingFromServer; }
            set { _loadingFromServer = value; }
        }

        [DataMember]
        [Browsable(false)]
        public int OriginalComponentTypeIndex
        {
            get { return _originalComponentTypeIndex; }
            set { _originalComponentTypeIndex = value; }
        }

        // Carries neither DataMember nor XML serialization, so it is lost on any serializer
        // round-trip and must be reassigned in memory.
        [Browsable(false)]
        [XmlIgnore]
        public BaseComponent InitialComponent
        {
            get
            {
                return _initialComponent;
            }
            set
            {
                _initialComponent = value;
            }
        }

        [DisplayName("Visible")]
        [DataMember]
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        [XmlIgnore]
        [DisplayName("Appearance")]
        [PropertyNameForPG("Appearance")]
        [HideLevel]
        public BaseComponentAppearance ComponentAppearance
        {
            get
            {
                // Yields null instead of throwing when the array is missing or too short; for
                // example, with two appearances and index 2 the getter returns null.
                return (_appearances != null && _appearances.Length > _originalComponentTypeIndex)
                    ? _appearances[_originalComponentTypeIndex]
                    : null;
            }
            set
            {
                // An assignment outside the array's range is silently dropped rather than growing
                // the array, so reading back afterwards still gives null.
                if (_appearances != null && _appearances.Length > _originalComponentTypeIndex)
                {
                    _appearances[_originalComponentTypeIndex] = value;
                }
            }
        }

        [DataMember]
        [Browsable(false)]
        public BaseComponentAppearance[] Appearances
        {
            get { return _appearances; }
            set { _appearances = value; }
        }

        // Starts as an empty list so a freshly built component resolves to no filter groups.
        private List<string> _affectedDriverGroups = new List<string>();
        [DisplayName("Filter groups")]
        [DriverGroupsAttribute]
        [DataMember]
        public List<string> AffectedDriverGroups
        {
            get { return _affectedDriverGroups; }
            set { _affectedDriverGroups = value; }

        }

        // A null appearance casts to null, but a non-null appearance of another type throws
        // InvalidCastException.
        public TComponentAppearance GenericComponentAppearance<TComponentAppearance>() where TComponentAppearance : BaseComponentAppearance
        {
            return (TComponentAppearance)ComponentAppearance;
        }

        // Kept out of XML and, lacking DataMember, out of DataContract output, which avoids
        // serializing the child-to-parent back link.
        [XmlIgnore]
        public ViewComponent ParentComponent { get => _parentComponent; set => _parentComponent = value; }
        [XmlIgnore]
        public Guid ParentId => ParentComponent != null ? ParentComponent.Id : Guid.Empty;

        // Two distinct instances with the same Id are equal, so a copy loaded from the server
        // matches the in-memory original.
        public bool Equals(BaseComponent obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true; return Equals(obj.Id, Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is BaseComponent)) return false;
            return Equals((BaseComponent)obj);
        }

        // The hash follows the mutable Id; changing Id while the component sits in a hash set or
        // dictionary makes it unfindable there.
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion

        #region IComparable Implementation

        // Hands off to the typed overload by casting with as, so a non-BaseComponent argument
        // arrives there as null.
        public int CompareTo(object obj)
        {
            return CompareTo(obj as BaseComponent);
        }

        #endregion

        // Returns null when no name has been set.
        public override string ToString()
        {
            return Name;
        }


        #region IComparable<BaseComponent> Members

        // Uses culture-sensitive string comparison; if either name is null the result is 0, so
        // unnamed components tie with every other component during sorting.
        public int CompareTo(BaseComponent other)
        {
            if (Name != null && other.Name != null)
            {
                return Name.CompareTo(other.Name);
            }
            return 0;
        }

        #endregion

        #region Public Methods


        // Produces one FilterGroup per stored group name in list order, resolved against the
        // parent's id, so a name listed twice yields two entries.
        public List<FilterGroup> GetAffectedDriverGroups(IEnumerable<IDriverGroup> driverGroups)
        {
            return _affectedDriverGroups.Select(affectedDriverGroup => FilterGroupHelper.GetFilterGroup(affectedDriverGroup, ParentId, driverGroups)).ToList();
        }

        // The base component references no documents; subclasses that point at other documents
        // override this to list them.
        public virtual IEnumerable<DocumentReferenceInfo> GetReferences()
        {
            return Enumerable.Empty<DocumentReferenceInfo>();
        }

        #endregion

        // Hook for subclasses to prepare their state just before storing; it pairs with
        // UpdateAfterSave, and the base does nothing.
        public virtual void UpdateBeforeSave() { }

        // Hook for subclasses to restore what they put aside before storing; the base does
        // nothing.
        public virtual void UpdateAfterSave() { }
    }
}
