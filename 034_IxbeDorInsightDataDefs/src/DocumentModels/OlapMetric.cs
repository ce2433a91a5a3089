/*
 * Metric whose values come from one measure of an OLAP cube, identified by the cube and connection
 * references and the Measure string. Its results are not kept in the database. It is stored as XML
 * under the category MetricOlap, and OlapMetricDocumentBuilder reports its references.
 * OlapDocumentBuilder creates these metrics and, on each save of the parent, copies its date
 * settings and dimensions into them.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.Olap;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	/// <summary>
	/// Represents metric calculated by olap cube.
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(DocumentReference<DataSource>))]
	[KnownType(typeof(DocumentReference<DataSourceTable>))]
	[XmlRoot("Metric")]
	[XmlInclude(typeof(DocumentReference<DataSourceTable>))]
	[XmlInclude(typeof(DocumentReference<DataSource>))]
	[DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricOlap", DocumentBuilder = typeof(OlapMetricDocumentBuilder))]
	public class OlapMetric : Metric
	{
		/// <summary>
		/// XmlSerializer needs a parameterless constructor to create the object when reading it
		/// back.
		/// </summary>
		public OlapMetric()
		{
		}

		/// <summary>
		/// OlapDocumentBuilder passes the measure id as name, so Name and Measure start out equal.
		/// </summary>
		public OlapMetric(Guid id, string name)
		{
			Id = id;
			Name = name;
		}

		/// <summary>
		/// Computed and constant, so it is left out of the XML.
		/// </summary>
		[XmlIgnore]
		public override bool StoreDataToDatabase
		{
			get { return false; }
		}

		public override EKPIKind MetricKind
		{
			get { return EKPIKind.Olap; }
		}

		private DocumentReference<DataSource> _olapConnection;

		[DataMember]
		public DocumentReference<DataSource> OlapConnection
		{
			get { return _olapConnection; }
			set { _olapConnection = value; }
		}

		private DocumentReference<OlapDataSourceTable> _olapCube;

		[DataMember]
		public DocumentReference<OlapDataSourceTable> OlapCube
		{
			get { return _olapCube; }
			set { _olapCube = value; }
		}

		private string _measure;

		[DataMember]
		public string Measure
		{
			get { return _measure; }
			set { _measure = value; }
		}

		/// <summary>
		/// Shown by its measure id rather than by Name.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return Measure;
			}
		}

		private string _dateTimeField;

		[DataMember]
		public string DateTimeField
		{
			get { return _dateTimeField; }
			set { _dateTimeField = value; }
		}

		private string _dateLevelName;

		[DataMember]
		public string DateLevelName
		{
			get { return _dateLevelName; }
			set { _dateLevelName = value; }
		}

		private string _dateFormat;

		/// <summary>
		/// Together with DateTimeField and DateLevelName, this is copied from the parent OLAP
		/// document on every save.
		/// </summary>
		[DataMember]
		public string DateFormatName
		{
			get { return _dateFormat; }
			set { _dateFormat = value; }
		}

		private OlapDrillDownTimeFormatCollection _applyedDateFormat;

		[DataMember]
		public OlapDrillDownTimeFormatCollection ApplyedDateFormat
		{
			get { return _applyedDateFormat; }
			set { _applyedDateFormat = value; }
		}
	}
}
