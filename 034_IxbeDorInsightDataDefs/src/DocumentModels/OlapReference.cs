/*
 * Extends a reference to an OlapMetric with the measure id, an availability flag, a display name
 * and a flag for unsaved changes.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   [Serializable]
   [System.Runtime.Serialization.DataContract]
   public class OlapReference : DocumentReference<OlapMetric>
   {
      private bool _isAvailable;
      private string _measureId;
      private bool _dirty;
      private string _visualName;

      public OlapReference()
      {
      }

      public OlapReference([NotNull] OlapMetric document)
         : base(document)
      {
         // Copies the metric's Measure into MeasureId; the (id, name) constructor leaves MeasureId
         // null.
         MeasureId = document.Measure;
      }

      public OlapReference(Guid id, string name)
         : base(id, name)
      {
      }

      [System.Runtime.Serialization.DataMember]
      [XmlAttribute]
      public bool IsAvailable
      {
         get { return _isAvailable; }
         set { _isAvailable = value; }
      }

      [System.Runtime.Serialization.DataMember]
      [XmlAttribute]
      public string MeasureId
      {
         get { return _measureId; }
         set { _measureId = value; }
      }

      /// <summary>
      /// Has neither XmlAttribute nor DataMember and is marked XmlIgnore, so neither serializer
      /// persists it; after loading it is false.
      /// </summary>
      [XmlIgnore]
      public bool Dirty
      {
         get { return _dirty; }
         set { _dirty = value; }
      }

      [XmlAttribute]
      [System.Runtime.Serialization.DataMember]
      public string VisualName
      {
         get { return _visualName; }
         set { _visualName = value; }
      }

      public override string ToString()
      {
         // Returns VisualName, which is null until it has been set.
         return VisualName;
      }
   }
}
