namespace IxbeDor.Insight.DataProcessing
{
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs.SpatialTypes;
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Options used for the drill down of geo data.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public readonly struct GeoDrillDownOptions : IEquatable<GeoDrillDownOptions>
	{
		/// <summary>
		/// The identifier of the layer in the visualization data source
		/// to be used when znd updating the associated control.
		/// </summary>
		[DataMember(Name = "LayerId", EmitDefaultValue = false)]
		readonly Guid layerId;

		/// <summary>
		/// The value indicating whether data points are linked to
		/// geo regions by name.
		/// </summary>
		[DataMember(Name = "LinkByName", EmitDefaultValue = false)]
		readonly bool linkByName;

		/// <summary>
		/// Creates a new instance of the <see cref="GeoDrillDownOptions"/> structure
		/// with the specified values of the parameters.
		/// </summary>
		/// <param name="layerId">
		/// The identifier of the layer in the visualization data source
		/// to be used when znd updating the associated control.
		/// </param>
		/// <param name="linkByName">
		/// The value indicating whether data points are linked to
		/// geo regions by name.
		/// </param>
		public GeoDrillDownOptions(Guid layerId, bool linkByName)
		{
			this.layerId = layerId;
			this.linkByName = linkByName;
		}

		/// <summary>
		/// Gets the identifier of the layer in the visualization data source
		/// to be used when znd updating the associated control.
		/// </summary>
		public Guid LayerId => this.layerId;

		/// <summary>
		/// Gets the value indicating whether data points are linked to
		/// geo regions by name.
		/// </summary>
		public bool LinkByName => this.linkByName;

		/// <inheritdoc/>
		public override bool Equals(object? obj)
		{
			// Pattern matching yields default for any other type, but the type test on the next
			// line still makes such an object unequal, so a null or foreign object never matches a
			// default-valued instance.
			var dimension = obj is GeoDrillDownOptions typedObj ? typedObj : default;
			return obj is GeoDrillDownOptions && this.Equals(dimension);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// XOR of the two hashes keeps equal instances hashing alike, which is all the equality
			// in this struct requires; both fields feed the hash because both are compared.
			return this.LayerId.GetHashCode()
				^ this.LinkByName.GetHashCode();
		}

		/// <inheritdoc/>
		public bool Equals(GeoDrillDownOptions other)
		{
			// Equality covers exactly the two fields, so two options that differ only by layer or
			// only by link mode are distinct dictionary values in GeoParameters.
			return other.LayerId == this.LayerId
				&& other.LinkByName == this.LinkByName;
		}

		/// <inheritdoc/>
		public static bool operator ==(GeoDrillDownOptions left, GeoDrillDownOptions right)
		{
			return left.Equals(right);
		}

		/// <inheritdoc/>
		public static bool operator !=(GeoDrillDownOptions left, GeoDrillDownOptions right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Contains geo filtering parameters.
	/// </summary>
	public sealed class GeoParameters : IEquatable<GeoParameters>
	{
		/// <summary>
		/// The comparer is built once per type, and the list of properties here is the whole
		/// definition of equality and hash for GeoParameters; a property added to the class but not
		/// here is ignored by both.
		/// </summary>
		static GeoParameters()
		{
			var builder = new ComparerBuilder<GeoParameters>();
			// Dictionaries are compared by content rather than reference, since each instance
			// holds its own copy made in the constructor.
			builder.AddEquality(item => item.DrillDowns, Comparers.DictionaryReadOnly<string, GeoDrillDownOptions>());
			builder.AddEquality(item => item.GeometryFilter);
			builder.AddEquality(item => item.ExcludeGeometryFilter);
			builder.AddEquality(item => item.ScaleFilter);
			builder.AddEquality(item => item.LayerFilters, Comparers.DictionaryReadOnly<Guid, object>());
			builder.AddEquality(item => item.AllShapes);
			builder.AddEquality(item => item.LayerId);
			builder.AddEquality(item => item.ZoomToData);
			builder.AddEquality(item => item.ControlSize);
			EqualityComparer = builder.ToEqualityComparer();
		}

		/// <inheritdoc/>
		public GeoParameters(Guid layerId, IEnumerable<KeyValuePair<string, GeoDrillDownOptions>> drilldowns,
			GeometryRect geometryFilter = default, GeometryRect excludeGeometryFilter = default, int scaleFilter = 1,
			IEnumerable<KeyValuePair<Guid, object>>? layerFilters = default, bool allShapes = false, bool zoomToData = false,
			GeometryPoint controlSize = default)
		{
			this.LayerId = layerId;
			// The input sequence is copied, so later changes to the caller's source do not reach
			// this instance; a null sequence becomes a shared empty dictionary rather than null.
			this.DrillDowns = drilldowns is not null
				? drilldowns.ToDictionary().AsReadOnly()
				: Sequence.EmptyReadOnlyDictionary<string, GeoDrillDownOptions>();
			this.GeometryFilter = geometryFilter;
			this.ExcludeGeometryFilter = excludeGeometryFilter;
			// The default scale filter is 1, not 0, when the caller does not pass one.
			this.ScaleFilter = scaleFilter;
			// A null set of layer filters is likewise replaced by an empty dictionary, so
			// LayerFilters is never null.
			this.LayerFilters = layerFilters is not null
				? layerFilters.ToDictionary().AsReadOnly()
				: Sequence.EmptyReadOnlyDictionary<Guid, object>();
			this.AllShapes = allShapes;
			this.ZoomToData = zoomToData;
			this.ControlSize = controlSize;
		}

		static EqualityComparer<GeoParameters> EqualityComparer { get; }

		/// <summary>
		/// Gets the identifier of the layer in the visualization data source
		/// to be used when znd updating the associated control.
		/// </summary>
		public Guid LayerId { get; }

		/// <summary>
		/// Gets the dictionary containing identifers of elements of a geo control and
		/// <see cref="GeoDrillDownOptions"/> describing drill-down options for these controls.
		/// </summary>
		public IReadOnlyDictionary<string, GeoDrillDownOptions> DrillDowns { get; }

		/// <summary>
		/// Gets the rectangle with the x- and y-coordinates containing raw data to filter data to render.
		/// </summary>
		public GeometryRect GeometryFilter { get; }

		/// <summary>
		/// Gets the rectangle with the x- and y-coordinates containing raw data to exclude data to render.
		/// </summary>
		public GeometryRect ExcludeGeometryFilter { get; }

		/// <summary>
		/// Gets the scale filter for data points.
		/// </summary>
		public int ScaleFilter { get; }

		/// <summary>
		/// Gets the dictionary containing identifers of filters and their values to filter a collection to render.
		/// </summary>
		public IReadOnlyDictionary<Guid, object?> LayerFilters { get; }

		/// <summary>
		/// Gets the value indicating whether all available shapes for this layer should be rendered,
		/// otherwise, only shapes with associated data.
		/// </summary>
		public bool AllShapes { get; }

		/// <summary>
		/// Gets the value indicating whether the style should be zoom-to-fit according to the existing geometries in a 2d space.
		/// </summary>
		public bool ZoomToData { get; }

		/// <summary>
		/// Gets the rectangle with the size of a control in a 2d point.
		/// </summary>
		public GeometryPoint ControlSize { get; }

		/// <inheritdoc/>
		public override bool Equals(object? obj) => this.Equals(obj as GeoParameters);

		/// <inheritdoc/>
		public override int GetHashCode() => EqualityComparer.GetHashCode(this);

		/// <inheritdoc/>
		public bool Equals(GeoParameters? other) => EqualityComparer.Equals(this, other);

		/// <inheritdoc/>
		public static bool operator ==(GeoParameters left, GeoParameters right) => Equals(left, right);

		/// <inheritdoc/>
		public static bool operator !=(GeoParameters left, GeoParameters right) => !(left == right);
	}
}
