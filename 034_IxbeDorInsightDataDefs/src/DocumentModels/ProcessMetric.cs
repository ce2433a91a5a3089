/*
 * Defines a metric document computed from a process, saved as XML under the category
 * "MetricProcess" and flagged as able to save data. Process supplies the dimension items for the
 * timed-dimension view, and Definition holds one of four definition kinds. FilterOptions,
 * DBMapping and StorageSettings carry the filtering and storage configuration. Whether data is
 * stored, and how events are saved, both depend only on whether StorageSettings is set.
 * CheckDocument adds a required-process rule to the base checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
  [Serializable]
  [DataContract(IsReference = true)]
  [XmlInclude(typeof (ProcessQueueDefinition))]
  [XmlInclude(typeof (ProcessCountDefinition))]
  [XmlInclude(typeof (ProcessRatioDefinition))]
  [XmlInclude(typeof (ProcessTimingDefinition))]
  [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricProcess", DocumentBuilder = typeof (ProcessMetricBuilder), DocumentType = EDocumentType.Data, CanSaveData = true)]
  [XmlRoot("Metric")]
  public class ProcessMetric : Metric, IStorableDocument, ICheckDocument, IDBMappingDocument, ITimedDimensionHolder, IDimensionItemsHolder, IDBName, IIdentifiable, IDocumentMarker
  {
    private DocumentReference<Process.Process> _process;
    /// <summary>
    /// Starts as a count definition, so Definition is never null, even before anything is assigned.
    /// </summary>
    private ProcessMetricDefinition _definition = new ProcessCountDefinition();
    private ProcessFilterOptions _filterOptions = new ProcessFilterOptions();
    private string _timeDimensionId;
    private DBMapping _dbMapping = new DBMapping();

    /// <summary>
    /// Reports Process whatever definition kind is chosen.
    /// </summary>
    public override EKPIKind MetricKind {
      get { return EKPIKind.Process; }
    }

    [DataMember]
    public DocumentReference<Process.Process> Process
    {
      get { return _process; }
      set { _process = value; }
    }

    [DataMember]
    [NotNull]
    public ProcessMetricDefinition Definition {
      get { return _definition; }
      set {
        // Definition, FilterOptions and DBMapping all reject null in the same way, so their
        // getters can be used without null checks.
        if (value == null)
          throw new ArgumentNullException("value");
        _definition = value;
      }
    }

    [DataMember]
    [NotNull]
    public ProcessFilterOptions FilterOptions {
      get { return _filterOptions; }
      set {
        if (value == null)
          throw new ArgumentNullException("value");
        _filterOptions = value;
      }
    }

    [DataMember]
    [CanBeNull]
    public DocumentStorageSettings StorageSettings { get; set; }

    [XmlIgnore]
    public override bool StoreDataToDatabase {
      // True exactly when StorageSettings is present. Clearing the settings turns storing off.
      get { return StorageSettings != null; }
    }

    [DataMember]
    [XmlAttribute]
    [NotNull]
    [DefaultValue("")]
    public override string TimeDimensionId {
      [DebuggerStepThrough] get { return _timeDimensionId; }
      set {
        if (value == null)
          throw new ArgumentNullException("value");
        _timeDimensionId = value;
      }
    }

    [XmlIgnore]
    DimensionItemCollection ITimedDimensionHolder.Items
    {
      get {
        // Throws when the referenced process document is not loaded, where PreProcessedMetric
        // returns null in the same situation.
        if (Process.Document == null)
          throw new InvalidOperationException("Process document is not loaded.");
        return Process.Document.Items;
      }
    }

    [DataMember]
    public DBMapping DBMapping {
      get { return _dbMapping; }
      set {
        if (value == null)
          throw new ArgumentNullException("value");
        _dbMapping = value;
      }
    }

    [XmlIgnore]
    bool IDBMappingDocument.IsInsertSelectQuery {
      // Always false for this document type.
      get { return false; }
    }

    /// <summary>
    /// Stored rows follow the storage settings; without them the metric is calculated on demand.
    /// </summary>
    EEventSavingMode IDBMappingDocument.SaveEventToRepository => StorageSettings == null ? EEventSavingMode.OnDemand : StorageSettings.SaveToMetricsMart;

    /// <summary>
    /// Indexes are never rebuilt for this document.
    /// </summary>
    bool IDBMappingDocument.RebuildIndexes => false;

    [XmlIgnore]
    bool IDBMappingDocument.IsDirectQuery {
      // Always reports false, and the setter discards any assigned value.
      get { return false; }
      set {
      }
    }

    public override List<DocumentErrorArgs> CheckDocument(IDocumentStorage repository) {
      // Keeps the base errors and adds one. Only a null Process is flagged, as a save Error; an
      // unloaded process document passes this check.
      List<DocumentErrorArgs> errors = base.CheckDocument(repository);
      if (Process == null)
        errors.Add(new DocumentErrorArgs(DocumentError.Save, "Process can not be empty.", EProblemLevel.Error));
      return errors;
    }
  }
}
