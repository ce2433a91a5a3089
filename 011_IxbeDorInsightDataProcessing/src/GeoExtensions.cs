using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing {
	/// <summary>
	/// Lookups over a geo database document; each method checks the collections it reads for null
	/// first and throws ArgumentException naming geo.
	/// </summary>
	internal static class  GeoExtensions {
		/// <summary>
		///   Returns a <see cref="GeoDatabaseDocument.GeoLayers" /> and <see cref="GeoDatabaseDocument.SpecialLayers" />.
		/// </summary>
		/// <param name="geo">
		///   A <see cref="GeoDatabaseDocument.GeoLayers" />.
		/// </param>
		/// <returns>
		///   A read only collection of <see cref="GeoLayer" />.
		/// </returns>
		public static ReadOnlyDictionary<Guid, GeoLayer> GetLayers( this GeoDatabaseDocument geo ) {
			if( geo is null ) {
				throw new ArgumentNullException( nameof( geo ) );
			}
			if( geo.GeoLayers is null ) {
				throw new ArgumentException( "" + nameof( geo ) + "." + nameof( geo.GeoLayers ) + " == null", nameof( geo ) );
			}
			if( geo.SpecialLayers is null ) {
				throw new ArgumentException( "" + nameof( geo ) + "." + nameof( geo.SpecialLayers ) + " == null", nameof( geo ) );
			}
			// ToDictionary throws ArgumentException when the same Id appears twice across
			// GeoLayers and SpecialLayers, so every Id must be unique over both lists together.
			Dictionary<Guid, GeoLayer> layersById = geo.GeoLayers.Concat( geo.SpecialLayers ).ToDictionary( item => item.Id );
			return layersById.AsReadOnly( );
		}

		/// <summary>
		///   Returns a <see cref="GeoLayer" /> for the specified <see cref="GeoLayer" />.<see cref="ModelObject.Id" />.
		/// </summary>
		/// <param name="geo">
		///   A <see cref="GeoDatabaseDocument.GeoLayers" />.
		/// </param>
		/// <param name="layerId">
		///   The <see cref="GeoLayer" />.<see cref="ModelObject.Id" />.
		/// </param>
		/// <returns>
		///   A single <see cref="GeoLayer" />.
		/// </returns>
		public static GeoLayer GetLayer( this GeoDatabaseDocument geo, Guid layerId ) {
			if( geo is null ) {
				throw new ArgumentNullException( nameof( geo ) );
			}
			if( geo.GeoLayers is null ) {
				throw new ArgumentException( "" + nameof( geo ) + "." + nameof( geo.GeoLayers ) + " == null", nameof( geo ) );
			}
			if( geo.SpecialLayers is null ) {
				throw new ArgumentException( "" + nameof( geo ) + "." + nameof( geo.SpecialLayers ) + " == null", nameof( geo ) );
			}
			// First throws InvalidOperationException when no layer matches; when several match,
			// the one from GeoLayers wins over SpecialLayers because it comes first in the
			// concatenation.
			return geo.GeoLayers.Concat( geo.SpecialLayers ).First( item => item.Id == layerId );
		}

		/// <summary>
		///   Returns a single <see cref="LayerDependency" /> that has the specified <see cref="LayerDependency.LayerId" /> and
		///   <see cref="LayerDependency.ParentLayerId" />.
		/// </summary>
		/// <param name="geo">
		///   A <see cref="GeoDatabaseDocument.LayerDependencies" />.
		/// </param>
		/// <param name="layerId">
		///   The <see cref="LayerDependency.LayerId" />.
		/// </param>
		/// <param name="parentId">
		///   The <see cref="LayerDependency.ParentLayerId" />.
		/// </param>
		/// <returns>
		///   A single <see cref="LayerDependency" />.
		/// </returns>
		public static LayerDependency GetLayerDependency( this GeoDatabaseDocument geo, Guid layerId, Guid parentId ) {
			if( geo is null ) {
				throw new ArgumentNullException( nameof( geo ) );
			}
			if( geo.LayerDependencies is null ) {
				throw new ArgumentException( "" + nameof( geo ) + "." + nameof( geo.LayerDependencies ) + " == null", nameof( geo ) );
			}
			// Both ids must match on the same dependency; First throws InvalidOperationException
			// when none does, and returns the earliest when several do.
			return geo.LayerDependencies.First( item => item.LayerId == layerId && item.ParentLayerId == parentId );
		}
	}
}
