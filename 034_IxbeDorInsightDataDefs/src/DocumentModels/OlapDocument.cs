/*
 * Describes an OLAP-backed document: the connection and cube it reads, the measures with their
 * display formats, the dimensions, the metrics exposed for calculation, and how time is sliced.
 * Every member is a plain get/set with no validation, so keeping Metrics consistent with Measures
 * and Dimensions is up to the code that fills it. Of these fields only _metrics starts non-null;
 * the references and the other collections stay null until assigned. ApplyedDateFormat has no
 * DataMember, so a DataContract round trip does not carry it, although XmlSerializer still sees it
 * as a public read/write property.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.Olap;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   [Serializable]
   [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "OlapMetricDocument", DocumentBuilder = typeof(OlapDocumentBuilder), DocumentType = EDocumentType.Data)]
   [System.Runtime.Serialization.DataContract]
   public class OlapDocument : RepositoryDocument
   {
      private DocumentReference<DataSource> _olapConnection;
      private DocumentReference<OlapDataSourceTable> _olapCube;
      private List<OlapMeasure> _measures;
      private DimensionItemCollection _dimensions;
      /// <summary>
      /// Starts as an empty list so callers can add to it without a null check.
      /// </summary>
      private List<OlapReference> _metrics = new List<OlapReference>();
      private string _dateTimeField;
      private string _dateLevelName;
      private string _dateFormat;
      /// <summary>
      /// Backing field for ApplyedDateFormat; it is excluded from DataContract serialization.
      /// </summary>
      private OlapDrillDownTimeFormatCollection _applyedDateFormat;

      public OlapDocument()
      { }

      /// <summary>
      /// Sets only the inherited Id and Name; every other field keeps its default.
      /// </summary>
      public OlapDocument(Guid id, string name)
      {
         Id = id;
         Name = name;
      }
      [System.Runtime.Serialization.DataMember]
      public DocumentReference<DataSource> OlapConnection
      {
         get { return _olapConnection; }
         set { _olapConnection = value; }
      }


      [System.Runtime.Serialization.DataMember]
      public DocumentReference<OlapDataSourceTable> OlapCube
      {
         get { return _olapCube; }
         set { _olapCube = value; }
      }

      [System.Runtime.Serialization.DataMember]
      public List<OlapMeasure> Measures
      {
         get { return _measures; }
         set { _measures = value; }
      }

      [System.Runtime.Serialization.DataMember]
      public DimensionItemCollection Dimensions
      {
         get { return _dimensions; }
         set { _dimensions = value; }
      }

      /// <summary>
      /// Metrics contains olap measures that are visible/editable by calculation engine.
      /// </summary>
      /// <remarks>
      /// It is filled based on Measures and presence in Dimensions.
      /// </remarks>
      [System.Runtime.Serialization.DataMember]
      public List<OlapReference> Metrics
      {
         get { return _metrics; }
         set { _metrics = value; }
      }

      /// <summary>
      /// DateTimeField is time field which is relevant only when division is by <see cref="OlapDrillDownTimeScales"/> in 
      /// <see cref="DateLevelName"/> property
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      public string DateTimeField
      {
         get { return _dateTimeField; }
         set { _dateTimeField = value; }
      }

      /// <summary>
      /// It is a scale for <see cref="DateTimeField"/>
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      public string DateLevelName
      {
         get { return _dateLevelName; }
         set { _dateLevelName = value; }
      }

      [System.Runtime.Serialization.DataMember]
      public string DateFormatName
      {
         // The property name differs from the field name: DateFormatName reads and writes
         // _dateFormat.
         get { return _dateFormat; }
         set { _dateFormat = value; }
      }

      public OlapDrillDownTimeFormatCollection ApplyedDateFormat
      {
         get { return _applyedDateFormat; }
         set { _applyedDateFormat = value; }
      }
   }

   /// <summary>
   /// Pairs an OLAP measure id with a reference to the Format used to display it.
   /// </summary>
   [Serializable]
   [System.Runtime.Serialization.DataContract]
   public class OlapMeasure
   {
      private string _measureId;
      /// <summary>
      /// Stored as an InsightObjectReference, so it compares by the Format's id and name rather
      /// than by a loaded object.
      /// </summary>
      private InsightObjectReference<Format> _format;
      [System.Runtime.Serialization.DataMember]
      [System.Xml.Serialization.XmlAttribute]
      public string MeasureId
      {
         get { return _measureId; }
         set { _measureId = value; }
      }

      [System.Runtime.Serialization.DataMember]
      public InsightObjectReference<Format> Format
      {
         get { return _format; }
         set { _format = value; }
      }
   }
}
