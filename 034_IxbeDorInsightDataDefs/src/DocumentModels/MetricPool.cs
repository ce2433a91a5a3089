/*
 * Stores a repository document made of a StandardMetric template and references to the metrics
 * generated from it. Through several table and holder interfaces it exposes the template's
 * dimensions, database name and storage settings. Nearly every interface member forwards to the
 * template, so assigning a new Template changes DBName, Items, TableName and the IDBTable fields
 * together. CheckDocument checks the template's dimensions before a save and returns the problems
 * as a list instead of throwing; an empty list means none were found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   /// <summary>
   /// Represent metric pool to generate multiple metrics.
   /// </summary>
   [Serializable]
   [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricPool", DocumentBuilder = typeof(Builders.MetricPoolBuilder), DocumentType = EDocumentType.Data, CanSaveData = true)]
   [System.Runtime.Serialization.DataContract(IsReference = true)]
   public class MetricPool : RepositoryDocument, ICheckDocument, ITimedDimensionHolder, IDimensionItemsHolder, IDBName, IDBTable, IStorableDocument
   {
      /// <summary>
      /// Both fields start non-null and both setters reject null, so their getters never return
      /// null.
      /// </summary>
      private StandardMetric _template = new StandardMetric();
      private DocumentReference<StandardMetric>[] _generatedMetrics = new DocumentReference<StandardMetric>[0];
      [NotNull]
      [System.Runtime.Serialization.DataMember]
      public StandardMetric Template
      {
         get { return _template; }
         set
         {
            if (value == null)
            {
               throw new ArgumentNullException("value");
            }
            _template = value;
         }
      }

      [System.Runtime.Serialization.DataMember]
      [NotNull]
      public DocumentReference<StandardMetric>[] GeneratedMetrics
      {
         get { return _generatedMetrics; }
         set
         {
            if (value == null)
            {
               throw new ArgumentNullException("value");
            }
            _generatedMetrics = value;
         }
      }

      #region Implementation of IDBName

      /// <summary>
      /// Reads and writes the template's DBName, so setting it here changes the template.
      /// </summary>
      public string DBName
      {
         get { return _template.DBName; }
         set { _template.DBName = value; }
      }

      /// <summary>
      /// The storage settings are those of the template, as DBName is.
      /// </summary>
      public DocumentStorageSettings StorageSettings
      {
         get { return _template.StorageSettings; }
         set { _template.StorageSettings = value; }
      }

      #endregion

      #region Implementation of ICheckDocument

      /// <summary>
      /// Applies five rules: at most one Time dimension, at most one Weight dimension, only
      /// MetricDimensionItem entries, a non-empty MetricId on each Value dimension, and no MetricId
      /// shared by two Value dimensions. Each rule adds at most one error. For example, Time
      /// dimensions "a", "b" and "c" produce one error listing "a,b,c".
      /// </summary>
      List<DocumentErrorArgs> ICheckDocument.CheckDocument(IDocumentStorage repository)
      {
         var errorArgList = new List<DocumentErrorArgs>();
         var timeDims = Template.Dimensions.Where(d => d.Purpose == DimensionPurpose.Time).ToArray();
         var weightDims = Template.Dimensions.Where(d => d.Purpose == DimensionPurpose.Weight).ToArray();
         string strDims;

         if (timeDims.Length > 1)
         {
            strDims = string.Join(",", timeDims.Select(f => f.Id));
            errorArgList.Add(new DocumentErrorArgs(DocumentError.Save, string.Format("Metric Pool can have only one Time field. Now there is Time fields: {0}", strDims), EProblemLevel.Error));
         }

         if (weightDims.Length > 1)
         {
            strDims = string.Join(",", weightDims.Select(f => f.Id));
            errorArgList.Add(new DocumentErrorArgs(DocumentError.Save, string.Format("Metric Pool can have only one Weight field. Now there is Weight fields: {0}", strDims), EProblemLevel.Error));
         }

         // Entries of any other type are then skipped by OfType in the MetricId checks below, so
         // they are reported only here.
         if (Template.Dimensions.Any(d => !(d is MetricDimensionItem)))
         {
            errorArgList.Add(new DocumentErrorArgs(DocumentError.Save, "Metric Pool can have only MetricDimensionItem in items list", EProblemLevel.Error));
         }

         if (Template.Dimensions.OfType<MetricDimensionItem>().Where(d => d.Purpose == DimensionPurpose.Value).Any(d => d.MetricId == Guid.Empty))
         {
            errorArgList.Add(new DocumentErrorArgs(DocumentError.Save, "Value field must have filled MetricId property", EProblemLevel.Error));
         }

         // Groups Value dimensions by MetricId. Two dimensions that both carry the same id form a
         // group of count 2 and raise the error. Two dimensions with Guid.Empty raise this error
         // as well as the empty-id error above.
         if (Template.Dimensions.OfType<MetricDimensionItem>().Where(d => d.Purpose == DimensionPurpose.Value)
            .GroupBy(d => d.MetricId)
            .Any(g => g.Count() > 1))
         {
            errorArgList.Add(new DocumentErrorArgs(DocumentError.Save, "Value field must have unique MetricId property", EProblemLevel.Error));
         }

         return errorArgList;
      }

      #endregion

      #region Implementation of ITimedDimensionHolder

      /// <summary>
      /// Read-only; the flag comes from the template.
      /// </summary>
      public bool StoreDataToDatabase
      {
         get { return Template.StoreDataToDatabase; }
      }

      #endregion

      #region Implementation of IDimensionItemsHolder

      /// <summary>
      /// The explicit implementation forwards to the template's time dimension id.
      /// </summary>
      string IDimensionItemsHolder.TimeDimensionId
      {
         get { return Template.TimeDimensionId; }
      }

      [XmlIgnore]
      public DimensionItemCollection Items
      {
         get { return Template.Dimensions; }
         set { Template.Dimensions = value; }
      }
      #endregion

      #region IDBTable Members

      bool IDBTable.ContainsField([NotNull] string fieldId)
      {
         if (fieldId == null)
         {
            throw new ArgumentNullException("fieldId");
         }

         // Looks up the field by its id string in the template's dimension collection.
         return Items.Contains(fieldId);
      }

      IDBField IDBTable.GetFieldById([NotNull] string fieldId)
      {
         if (fieldId == null)
         {
            throw new ArgumentNullException("fieldId");
         }

         // Passes null as the default, so an unknown id returns null instead of throwing.
         return Items.GetItemOrDefault(fieldId, null);
      }

      #endregion

      #region IDataSourceTable Members

      [XmlIgnore]
      public Guid DocumentId
      {
         // Exposes the document's Guid Id to table consumers.
         get { return Id; }
      }

      [XmlIgnore]
      IEnumerable<IDBField> IDBTable.Fields
      {
         get { return Items; }
      }

      [XmlIgnore]
      string IDBTable.Id
      {
         // Through IDBTable the table id is the document Name, while DocumentId supplies the Guid.
         get { return Name; }
      }

      [XmlIgnore]
      public string TableName
      {
         // Returns the same value as DBName: the template's database name.
         get { return Template.DBName; }
      }
      #endregion
   }
}
