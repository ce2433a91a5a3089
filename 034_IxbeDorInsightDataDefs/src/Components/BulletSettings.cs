/*
 * Serializable settings for a bullet cell. BulletSettings groups five BulletSeriesSettings slots
 * (projected, poor, satisfactory, target and good) with a row height and a flag for lining up the
 * target across rows. Each slot pairs a series id and a value with a value type and an optional
 * custom color. Both classes only hold state, and nothing here computes or validates it.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public class BulletSeriesSettings
	{
		#region Private members
		/// <summary>
		/// Guid.Empty until a series is assigned. DataContractSerializer does not run field
		/// initializers, so a payload without SeriesId also yields Guid.Empty.
		/// </summary>
		private Guid _seriesId = Guid.Empty;
		private double _value;
		private bool _useCustomColor;
		private SolidBackground _customColor = new SolidBackground("#FF000000");
		private EValueType _valueType;
		#endregion

		#region Properties
		[DataMember]
		public EValueType ValueType
		{
			get { return _valueType; }
			set { _valueType = value; }
		}

		[DataMember]
		public Guid SeriesId
		{
			get { return _seriesId; }
			set { _seriesId = value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			set { _value = value; }
		}

		[DataMember]
		public bool UseCustomColor
		{
			get { return _useCustomColor; }
			set { _useCustomColor = value; }
		}

		[DataMember]
		public SolidBackground CustomColor
		{
			get { return _customColor; }
			set { _customColor = value; }
		}

		#endregion
	}

	[DataContract]
	public class BulletSettings
	{
		#region Private members
		/// <summary>
		/// Each slot starts as its own instance, so the getters return non-null after construction.
		/// A deserialized object missing one of these members gets null instead, because
		/// DataContractSerializer does not run these initializers.
		/// </summary>
		private BulletSeriesSettings _projectedSeries = new BulletSeriesSettings();
		private BulletSeriesSettings _poorSeries = new BulletSeriesSettings();
		private BulletSeriesSettings _satisfactorySeries = new BulletSeriesSettings();
		private BulletSeriesSettings _targetSeries = new BulletSeriesSettings();
		private BulletSeriesSettings _goodSeries = new BulletSeriesSettings();
		/// <summary>
		/// The default of 18 applies only to objects built with new. Deserialized objects lacking
		/// Height get 0.
		/// </summary>
		private double _height = 18;
		#endregion

		#region Properties
		[DataMember]
		public BulletSeriesSettings ProjectedSeries
		{
			get { return _projectedSeries; }
			set { _projectedSeries = value; }
		}

		[DataMember]
		public BulletSeriesSettings PoorSeries
		{
			get { return _poorSeries; }
			set { _poorSeries = value; }
		}

		[DataMember]
		public BulletSeriesSettings SatisfactorySeries
		{
			get { return _satisfactorySeries; }
			set { _satisfactorySeries = value; }
		}

		[DataMember]
		public BulletSeriesSettings TargetSeries
		{
			get { return _targetSeries; }
			set { _targetSeries = value; }
		}

		[DataMember]
		public BulletSeriesSettings GoodSeries
		{
			get { return _goodSeries; }
			set { _goodSeries = value; }
		}

		[DataMember]
		public double Height
		{
			get { return _height; }
			set { _height = value; }
		}

		private bool _lineUpTargetForAllRows;
		[DataMember]
		public bool LineUpTargetForAllRows
		{
			get { return _lineUpTargetForAllRows; }
			set { _lineUpTargetForAllRows = value; }
		}
		#endregion
	}
}
