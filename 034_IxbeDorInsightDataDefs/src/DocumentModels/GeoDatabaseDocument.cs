using IxbeDor.Insight.DataDefs.DAL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Common;
using System.Collections.ObjectModel;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	/// <summary>
	/// Singleton geo document; its id is always GeoDatabaseDocumentId, which the builder-facing
	/// constructor sets.
	/// </summary>
	[Serializable]
	[DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml
        , Category = "GeoDatabase"
        , DocumentBuilder = typeof(GeoDatabaseDocumentBuilder)
        , IsSingleton = true)]
	public class GeoDatabaseDocument : DocumentBase
    {
        bool _useGeoDb = false;

        List<GeoLayer> _geoLayers = new List<GeoLayer>();

        List<GeoLayer> _specialLayers = new List<GeoLayer>();

        List<LayerDependency> _layerDependencies = new List<LayerDependency>();

        string _locale = string.Empty;

        public GeoDatabaseDocument()
        {
        }

        /// <summary>
        /// The parameters are not used; only the fixed id and name are set.
        /// </summary>
        public GeoDatabaseDocument(bool auto, IDocumentStorage storage)
        {
            // Geo document id is constant
            Id = GeoDatabaseDocumentId;
            Name = "Geo Document";
        }

        /// <summary>
        /// Returns a translated deep copy only when localization applies and there are layers;
        /// otherwise returns this instance, which callers must not modify.
        /// </summary>
        public override DocumentBase Localize(ProjectStorageHolder holder, User user)
        {
            if (holder.LocalizationTables.UseLocalization(user) && GeoLayers.Count > 0)
            {
                // The copy keeps the translation from changing layer names in the shared document.
                var result = this.DeepClone();
                // Geo layers name is localized
                ReadOnlyDictionary<string, string> map = holder.LocalizationTables.GetTranslationMap(user);
                foreach (GeoLayer layer in result.GeoLayers)
                {
                    layer.Name = LocalizationTables.Translate(layer.Name, map);
                }
                return result;
            }
            return this;
        }

        [DataMember]
        [XmlArray]
        public List<LayerDependency> LayerDependencies
        {
            get
            {
                return _layerDependencies;
            }
            set
            {
                _layerDependencies = value;
            }
        }

        [DataMember]
        [XmlAttribute]
        public string Locale
        {
            get
            {
                return _locale;
            }
            set
            {
                _locale = value;
            }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(false)]
        public bool UseGeoDb
        {
            get
            {
                return _useGeoDb;
            }
            set
            {
                _useGeoDb = value;
            }
        }

        [DataMember]
        [XmlArray]
        public List<GeoLayer> GeoLayers
        {
            get
            {
                return _geoLayers;
            }
            set
            {
                _geoLayers = value;
            }
        }

        [DataMember]
        [XmlArray]
        public List<GeoLayer> SpecialLayers
        {
            get
            {
                return _specialLayers;
            }
            set
            {
                _specialLayers = value;
            }
        }

        /// <summary>
        /// No initializer, so this is null until set or deserialized, unlike the layer lists.
        /// </summary>
        [DataMember]
        [XmlArray]
        public List<GeoDataDefinition> UploadedGeoDataDefinitions
        {
            get;
            set;
        }


        /// <summary>
        /// Layer id to shapes waiting to be written; kept out of XML, so it exists only in transfer
        /// and memory.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public Dictionary<Guid, List<GeoShapeDefinition>> LayerDataToUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed ids of the built-in layers; saved documents and dependencies refer to layers by
        /// these values.
        /// </summary>
        public static readonly Guid LabelsLayerId = new Guid("2B50FB56-322F-4D58-BD5E-CF4737F4E86A");

        public static readonly Guid CitiesLayerId = new Guid("E9A996FF-1B35-49CC-8F5F-21E1D1FB4284");

        public static readonly Guid ZipCodesLayerId = new Guid("A6C12275-E816-4273-ADC3-3BE275A77193");

        public static readonly Guid CountriesLayerId = new Guid("A6F9E37B-3341-4594-A28E-54406B47043C");

        public static readonly Guid CountiesLayerId = new Guid("8805D722-013E-4A3F-BAA1-6913BD4C9F47");

        public static readonly Guid StatesLayerId = new Guid("5C4CA07D-5F1C-424F-89C9-6E606DFBD46E");

        public static readonly Guid BaseMapLayerId = new Guid("1D63B498-83A4-408D-9535-386A780F8DF2");

        public static readonly Guid GeoDatabaseDocumentId = new Guid("d7b1adbb-d828-4fa3-ad08-b08fc2f80507");

    }

	/// <summary>
	/// Instance of this class categorizes uploaded GeoShapes. Each of them should correspond a layer with the identifier LayerId.
	/// </summary>
	[DataContract]
	public class GeoDataDefinition
	{
		/// <summary>
		/// ID of the uploaded GEO shapes set. Must be unique.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public Guid Id
		{
			get;
			set;
		}

        /// <summary>
        /// Name of the uploaded GEO shapes set
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

		/// <summary>
		/// Geo layer identifier. Uplodaded shapes should match the LayerId.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public Guid Layer
		{
			get;
			set;
		}

		/// <summary>
		/// Name of database table column in which to store the CODE value that uploaded shapes associate with the corresponding mapped features.
		/// </summary>
        [DataMember]
        [XmlAttribute]
        public string CodeField
        {
            get;
            set;
        }

		/// <summary>
		/// Name of database table column in which to store the NAME value that uploaded shapes associate with the corresponding mapped features.
		/// </summary>
        [DataMember]
        [XmlAttribute]
        public string NameField
        {
            get;
            set;
        }

        /// <summary>
        /// Resource/fileuploading
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string FilePath
        {
            get;
            set;
        }

		/// <summary>
		/// Map associating GEO shapes of an uploaded set with those in the layer
		/// </summary>
		[DataMember]
		[XmlArray]
		public List<CustomGeoShapeMapping> Mapping
		{
			get;
			set;
		}

        /// <summary>
        /// These three flags are excluded from XML and describe pending work on the upload rather
        /// than saved state.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public bool NeedUpdate
        {
            get;
            set;
        }

        [DataMember]
        [XmlIgnore]
        public bool NeedDelete
        {
            get;
            set;
        }

        /// <summary>
        /// Layer the upload belonged to before being moved, so its old shapes can be found.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public Guid? OldLayerId
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Links one uploaded value to a layer.
    /// </summary>
    [DataContract]
    public class CustomGeoShapeMapping
    {
        [DataMember]
        [XmlAttribute]
        public Guid LayerId
        {
            get;
            set;
        }

        [DataMember]
        [XmlAttribute]
        public string Value
        {
            get;
            set;
        }

		/// <summary>
		/// Identifies whether column represented by FieldName stores fixed values or values that can be changed by user.
		/// </summary>
        [DataMember]
        [XmlAttribute]
        public bool UseFixed
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One uploaded shape as identified by id, code and name; carried only in LayerDataToUpdate.
    /// </summary>
    [DataContract]
    public class GeoShapeDefinition
    {
        [DataMember]
        public string Id
        {
            get;
            set;
        }

        [DataMember]
        public string Code
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }
    }

	/// <summary>
	/// Instance of this class associates two layers. It is used for drilldown functionality.
	/// </summary>
    [Serializable]
    [DataContract]
    public class LayerDependency
    {
        Guid _parentLayerId;

        string _parentFieldName;

        Guid _layerId;

        string _fieldName;

        /// <summary>
        /// Name of column in the table of the parent layer, value of which the Fieldname elements depend on. (Example: country_code)
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string ParentFieldName
        {
            get
            {
                return _parentFieldName;
            }
            set
            {
                _parentFieldName = value;
            }
        }

        /// <summary>
        /// Identifier of layer, drilldown to which depends on the selection made. This is a mapping.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public Guid ParentLayerId
        {
            get
            {
                return _parentLayerId;
            }
            set
            {
                _parentLayerId = value;
            }
        }

		/// <summary>
		/// Identifier of layer that selection of a feature in parent layer applies to.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public Guid LayerId
        {
            get
            {
                return _layerId;
            }
            set
            {
                _layerId = value;
            }
        }

		/// <summary>
		/// Name of table column that selection of a feature in ParentLayerId applies to.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public string FieldName
        {
            get
            {
                return _fieldName;
            }
            set
            {
                _fieldName = value;
            }
        }
    }

	/// <summary>
	/// Instance of this class keeps mapping that allows GEO shapes to be plotted on the map.
	/// </summary>
    [Serializable]
    [DataContract]
    public class GeoLayer
    {
        /// <summary>
        /// The string backing fields may be null, but every string property reads as empty in that
        /// case.
        /// </summary>
        Guid _id;

        string _name = null;

        string _table = null;

        string _idField = null;

        string _nameField = null;

        string _codeField = null;

        int _maxScale;

        string _geomField = null;

        string _geom1Field = null;

        string _geom2Field = null;

        string _geom3Field = null;

        string _xField = null;

        string _yField = null;

        string _centerField = null;

        string _scaleField = null;

        int _drillDownOrder = 0;

        string _x1Field = null;

        string _y1Field = null;

        string _x2Field = null;

        string _y2Field = null;

        int _layerPosition;

        bool _canLoadCustomShapes = false;

        public GeoLayer() {}

        public GeoLayer(string name, Guid id)
        {
            _name = name;
            _id = id;
        }

		/// <summary>
		/// For a point database structure column in Table that holds .NET IFormatProvider style format representaion of a decimal value. 
		/// E.g ". 00000;. 00000;0. 00000" holds format to represent a decimal with 5 digits after the decimal place mark.
		/// For a point database structure column in Table that holds a.NET value of type System.Double.
		/// For a polygon or polyline database structure column in Table that holds a pair of semicolon separated Coordinates. 
		/// The first value of the pair defines reduction level (IFormatProvider style format representaion of zero, on the left hand side of semicolon) 
		/// and the second value defines preference order for a polyline (IFormatProvider style format representaion of one).
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string IdField
		{
			get
			{
				return _idField ?? string.Empty;
			}
			set
			{
				_idField = value;
			}
		}

        /// <summary>
        /// Unique identifier of the layer
        /// </summary>
		[DataMember]
		[XmlAttribute]
		public Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// Drilldown order of the layer. 0 means no drilldown. 1 for primary entity. 2 for secondary...
		/// </summary>
        [DataMember]
        [XmlAttribute]
        [DefaultValue(0)]
		public int DrillDownOrder
		{
			get
			{
				return _drillDownOrder;
			}
			set
			{
				_drillDownOrder = value;
			}
		}

		/// <summary>
		/// For a polygon database structure column in Table that holds High Accuracy Well Known Text representaion of a polygon.
		/// For a polyline database structure Empty string.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
		public string Geom3Field
		{
			get
			{
				return _geom3Field ?? string.Empty;
			}
			set
			{
				_geom3Field = value;
			}
		}

		/// <summary>
		/// For a polygon database structure column in Table that holds Well Known Binary Zipped representaion of a polygon.
		/// For a polyline database structure column in Table that holds Well Known Binary Zipped representaion of a polyline.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string GeomField
		{
			get
			{
				return _geomField ?? string.Empty;
			}
			set
			{
				_geomField = value;
			}
		}

		/// <summary>
		/// For a polygon database structure column in Table that holds Runtime XML representation of a polygon.
		/// For a polyline database structure column in Table that holds Runtime XML representation of a polyline.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string Geom1Field
		{
			get
			{
				return _geom1Field ?? string.Empty;
			}
			set
			{
				_geom1Field = value;
			}
		}

		/// <summary>
		/// For a polygon database structure column in Table that holds Keyhole Markup Language Fragment representaion of a polygon.
		/// For a polyline database structure column in Table that hols Keyhole Markup Language Fragment representaion of a polyline.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string Geom2Field
		{
			get
			{
				return _geom2Field ?? string.Empty;
			}
			set
			{
				_geom2Field = value;
			}
		}

		/// <summary>
		/// For a polygon or polyline layer Empty string, as scale field is applied to both the Center column and point layer level fields.
		/// For a poin database structure column deffined by ScaleField that holds an integer value that defines level at which features in this layer are visible.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string ScaleField
		{
			get
			{
				return _scaleField ?? string.Empty;
			}
			set
			{
				_scaleField = value;
			}
		}

		/// <summary>
		/// For a polyline database structure column in Table that holds text representaion of a SegmentId, Name or Description that is displayed on the map.
		/// For a polygon database structure column in Table that holds text representaion of a value that is displayed on the map. 
		/// This value is safely copied to a layer level fields XField and YField defined by this record.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[JsonConverter(typeof(JsonTextLocalizationConverter))]
		[DefaultValue("")]
		public string Name
		{
			get
			{
				return _name ?? string.Empty;
			}
			set
			{
				_name = value;
			}
		}

        /// <summary>
        /// Layer table name
        /// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
        public string Table
		{
			get
			{
				return _table ?? string.Empty;
			}
			set
			{
				_table = value;
			}
		}

		/// <summary>
		/// For a polyline database structure column in Table that holds text representaion of a Name that is displayed on the map.
		/// For a polygon database structure Empty string, as the column is expected to be safely copied by a record of this table.
		/// For a point database structure column in Table that holds text representaion of a Name that is displayed on the map.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
		public string NameField
		{
			get
			{
				return _nameField ?? string.Empty;
			}
			set
			{
				_nameField = value;
			}
		}

		/// <summary>
		/// For a polyline database structure column in Table that holds text representaion of a Code that is displayed on the map.
		/// For a polygon database structure Empty string.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
		public string CodeField
		{
			get
			{
				return _codeField ?? string.Empty;
			}
			set
			{
				_codeField = value;
			}
		}
		
        /// <summary>
        /// Layer maximum scale. Higher number - more detailed scale. 0 has a special meaning of no maximum.
        /// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue(0)]
		public int MaxScale
		{
			get
			{
				return _maxScale;
			}
			set
			{
				_maxScale = value;
			}
		}

        /// <summary>
        /// Groups map scales into three bands: 1 gives rank 1, 2 or 3 give rank 2, 4 and up give
        /// rank 3. A scale below 1 throws.
        /// </summary>
        public static int ScaleRank(int scale)
        {
            if (scale < 1)
            {
                throw new ArgumentOutOfRangeException("scale", scale, "Scale should be greather than or equal 1.");
            }

            switch (scale)
            {
                case 1: return 1;
                case 2:
                case 3:
                    return 2;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Picks one of three values by scale band; for example scale 3 returns match2 and scale 10
        /// returns match3.
        /// </summary>
        public static T MatchScale<T>(int scale, T match1, T match2, T match3)
        {
            switch (ScaleRank(scale))
            {
                case 1:
                    return match1;
                case 2:
                    return match2;
                default:
                    return match3;
            }
        }

        /// <summary>
        /// Returns match when the requested rank is at least the band of the scale. For example
        /// scale 2 is band 2, so rank 1 returns unmatched and rank 3 returns match.
        /// </summary>
        public static T MatchRank<T>(int scale, int rank, T match, T unmatched = default(T))
        {
            var layerRank = ScaleRank(scale);
            if (rank < layerRank) return unmatched;
            else return match;
        }

        /// <summary>
        /// Scale 1 uses Geom1Field, scales 2 and 3 use Geom2Field, and finer scales use Geom3Field;
        /// a scale below 1 throws.
        /// </summary>
        public string GetGeomField(int scale)
        {
            return MatchScale(scale, Geom1Field, Geom2Field, Geom3Field);
        }

		/// <summary>
		/// For a polygon database structure column in Table that holds a text representaion of a value that is diplayed on the map and carries a symbolic value for GEO
		/// shapes. Normally ths values are identical to those displayed on the map.
		/// For a polyline database structure Empty string.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        public string XField
		{
			get
            {
                return _xField ?? string.Empty;
			}
			set
			{
				_xField = value;
			}
		}

		/// <summary>
		/// For a polygon database structure Empty string unless label is supposed to use a different value than displayed on the map.
		/// For a polyline database structure Empty string.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
		public string YField
		{
			get
			{
				return _yField ?? string.Empty;
			}
			set
			{
				_yField = value;
			}
		}
		
		/// <summary>
		/// For a polygon database structure column defined by CenterField that holds a text-format representation of GEO coordinates (latitudinal degrees (-90 to 90) and
		/// lognitudinal degrees (-180 to 180, counted from the Prime Meridian, or 0 degrees), separated by comma) of a label position. Should any value passed to HTTP/REST GET method
		/// fail validation, the layer will default to the coordinates stored in the polygon database structure column in Table defined by YField.
		/// For a polyline database structure Empty string.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
		public string CenterField
		{
			get
			{
				return _centerField ?? string.Empty;
			}
			set
			{
				_centerField = value;
			}
		}
		
		/// <summary>
		/// For a polygon or polyline layer Empty string, as X1Field is applied to both the Center column and point layer level fields.
		/// For a polyline database structure column defined by X1Field that holds a text representaion of a SegmentId, that holds the first segment id of a total count of X1Field values
		/// that define the path from one point to another that this polyline passes through.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
        [XmlAttribute]
        [DefaultValue("")]
		public string X1Field
		{
			get
			{
				return _x1Field ?? string.Empty;
			}
			set
			{
				_x1Field = value;
			}
		}

		/// <summary>
		/// For a polygon or polyline layer Empty string, as Y1Field is applied to both the Center column and point layer level fields.
		/// For a polyline database structure column defined by Y1Field that holds a text representaion of a SegmentId, that holds the second segment id of a total count of Y1Field values
		/// that define the path from one point to another that this polyline passes through.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string Y1Field
		{
			get
			{
				return _y1Field ?? string.Empty;
			}
			set
			{
				_y1Field = value;
			}
		}

		/// <summary>
		/// For a polygon or polyline layer Empty string, as X2Field is applied to both the Center column and point layer level fields.
		/// For a polyline database structure column defined by X2Field that holds a text representaion of a SegmentId, that holds the third segment id of a total count of X2Field values
		/// that define the path from one point to another that this polyline passes through.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string X2Field
		{
			get
			{
				return _x2Field ?? string.Empty;
			}
			set
			{
				_x2Field = value;
			}
		}

		/// <summary>
		/// For a polygon or polyline layer Empty string, as Y2Field is applied to both the Center column and point layer level fields.
		/// For a polyline database structure column defined by will hold a text representaion of a SegmentId, that holds the fourth segment id of a total count of Y2Field values
		/// that define the path from one point to another that this polyline passes through.
		/// For a point database structure Empty string.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		[DefaultValue("")]
		public string Y2Field
		{
			get
			{
				return _y2Field ?? string.Empty;
			}
			set
			{
				_y2Field = value;
			}
		}

		/// <summary>
		/// Identifies at which position layer will appear on map in comparison to other layers. Greater the value - closer to the top.
		/// </summary>
		[DataMember]
        [XmlAttribute]
		public int LayerPosition
        {
            get
            {
                return _layerPosition;
            }
            set
            {
                _layerPosition = value;
            }
        }

        /// <summary>
        /// Whether uploaded shape sets may be attached to this layer.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool CanLoadCustomShapes
        {
            get
            {
                return _canLoadCustomShapes;
            }
            set
            {
                _canLoadCustomShapes = value;
            }
        }
	}
}
