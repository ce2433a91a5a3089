/*
 * Defines a metric document, stored as XML under the category "MetricPreProcessed", whose values
 * are computed from the source document held in BasedOnDocument. The source can be a process, a
 * record document or a standard metric. The runtime type of that reference decides MetricKind, and
 * the source's dimension items are what the ITimedDimensionHolder view exposes. Each value's time
 * comes from a time dimension id, a fixed value or the time of data load. Setting a non-blank id
 * clears the fixed value, and setting a fixed value clears the id. Helpers add, find and remove
 * entries in the inherited Dimensions collection, and GetUsedDocuments reports the source plus
 * every translation table the dimensions reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.Process;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
  /// <summary>
  /// The root name "Metric" is the same one ProcessMetric uses. The three KnownType entries let the
  /// data contract serializer accept each reference type that BasedOnDocument can hold.
  /// </summary>
  [XmlRoot("Metric")]
  [DataContract(IsReference = true)]
  [KnownType(typeof (DocumentReference<RecordDocument>))]
  [KnownType(typeof (DocumentReference<Process.Process>))]
  [KnownType(typeof (DocumentReference<StandardMetric>))]
  [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricPreProcessed", DocumentBuilder = typeof (PreProcessedMetricBuilder))]
  [Serializable]
  public class PreProcessedMetric : StatementMetric, ITimedDimensionHolder, IDimensionItemsHolder, IDBName, IIdentifiable, IDocumentMarker
  {
    /// <summary>
    /// The reference's runtime type is what MetricKind tests and what picks the XML element name
    /// for BasedOnDocument.
    /// </summary>
    private DocumentReferenceBase _basedOnDocument;
    /// <summary>
    /// The initializer must equal the property's DefaultValue. XmlSerializer omits a value equal to
    /// DefaultValue when writing, so on reading it falls back to this initializer.
    /// </summary>
    private ETimeInterval _calculationInterval = ETimeInterval.Hour1;
    private bool _overwriteExistingValues = true;
    /// <summary>
    /// Empty rather than null, which keeps the NotNull contract and the DefaultValue("") round
    /// trip. An empty id means no time dimension is chosen.
    /// </summary>
    private string _timeDimensionId = "";
    /// <summary>
    /// Null means no fixed time, so MetricTimeSource falls through to the time of data load.
    /// </summary>
    private DateTime? _timeFixedValue;
    private bool _useClusteredIndex = true;

    /// <summary>
    /// Two granulation stages and a delete-after rule, each made of a flag, a count and intervals.
    /// No member of this class reads them; they are only stored and serialized.
    /// </summary>
    private bool _useGranulationFirst;
    private int _granulationFirstIntervalCount;
    private ETimeInterval _granulationFirstInterval = ETimeInterval.Week1;
    private ETimeInterval _granulationFirst = ETimeInterval.Week1;
    private bool _useGranulationSecond;
    private int _granulationSecondIntervalCount;
    private ETimeInterval _granulationSecondInterval = ETimeInterval.Month1;
    private ETimeInterval _granulationSecond = ETimeInterval.Month1;
    private bool _useDeleteAfter;
    private int _deleteAfterIntervalCount;
    private ETimeInterval _deleteAfterInterval = ETimeInterval.Month1;

    /// <summary>
    /// The element name written to XML depends on the runtime type of the reference. For example, a
    /// DocumentReference&lt;RecordDocument&gt; is written as BasedOnDocument_Record.
    /// </summary>
    [XmlElement("BasedOnDocument_Process", typeof (DocumentReference<Process.Process>))]
    [XmlElement("BasedOnDocument_Record", typeof (DocumentReference<RecordDocument>))]
    [XmlElement("BasedOnDocument_Metric", typeof (DocumentReference<StandardMetric>))]
    [DataMember]
    public DocumentReferenceBase BasedOnDocument
    {
      get { return _basedOnDocument; }
      set { _basedOnDocument = value; }
    }

    [DefaultValue(ETimeInterval.Hour1)]
    [XmlAttribute]
    [DataMember]
    public virtual ETimeInterval CalculationInterval
    {
      get { return _calculationInterval; }
      set { _calculationInterval = value; }
    }

    [DataMember]
    [DefaultValue(true)]
    [XmlAttribute]
    public bool OverwriteExistingValues
    {
      get { return _overwriteExistingValues; }
      set { _overwriteExistingValues = value; }
    }

    [XmlAttribute]
    [DataMember]
    public bool UseGranulationFirst
    {
      get { return _useGranulationFirst; }
      set { _useGranulationFirst = value; }
    }

    [XmlAttribute]
    [DataMember]
    public int GranulationFirstIntervalCount
    {
      get { return _granulationFirstIntervalCount; }
      set { _granulationFirstIntervalCount = value; }
    }

    [XmlAttribute]
    [DataMember]
    public ETimeInterval GranulationFirstInterval
    {
      get { return _granulationFirstInterval; }
      set { _granulationFirstInterval = value; }
    }

    [XmlAttribute]
    [DataMember]
    public ETimeInterval GranulationFirst
    {
      get { return _granulationFirst; }
      set { _granulationFirst = value; }
    }

    [DataMember]
    [XmlAttribute]
    public bool UseGranulationSecond
    {
      get { return _useGranulationSecond; }
      set { _useGranulationSecond = value; }
    }

    [DataMember]
    [XmlAttribute]
    public int GranulationSecondIntervalCount
    {
      get { return _granulationSecondIntervalCount; }
      set { _granulationSecondIntervalCount = value; }
    }

    [DataMember]
    [XmlAttribute]
    public ETimeInterval GranulationSecondInterval
    {
      get { return _granulationSecondInterval; }
      set { _granulationSecondInterval = value; }
    }

    [XmlAttribute]
    [DataMember]
    public ETimeInterval GranulationSecond
    {
      get { return _granulationSecond; }
      set { _granulationSecond = value; }
    }

    [DataMember]
    [XmlAttribute]
    public bool UseDeleteAfter
    {
      get { return _useDeleteAfter; }
      set { _useDeleteAfter = value; }
    }

    [DataMember]
    [XmlAttribute]
    public int DeleteAfterIntervalCount
    {
      get { return _deleteAfterIntervalCount; }
      set { _deleteAfterIntervalCount = value; }
    }

    [DataMember]
    [XmlAttribute]
    public ETimeInterval DeleteAfterInterval
    {
      get { return _deleteAfterInterval; }
      set { _deleteAfterInterval = value; }
    }

    [XmlElement]
    [DataMember]
    [DefaultValue(null)]
    public MetricPreAggregation PreAggregation { get; set; }

    public override EKPIKind MetricKind {
      get {
        // A record source yields Event and a process source yields Process. A standard-metric
        // source, or a null BasedOnDocument, yields Unknown.
        if (BasedOnDocument is DocumentReference<RecordDocument>)
          return EKPIKind.Event;
        if (BasedOnDocument is DocumentReference<Process.Process>)
          return EKPIKind.Process;
        return EKPIKind.Unknown;
      }
    }

    [XmlAttribute]
    [DataMember]
    [NotNull]
    [DefaultValue("")]
    public override string TimeDimensionId {
      [DebuggerStepThrough] get { return _timeDimensionId; }
      set {
        // Null is rejected, but empty or whitespace is accepted. Such an id leaves any fixed time
        // in place, because only a non-blank id clears it.
        if (value == null)
          throw new ArgumentNullException("value");
        _timeDimensionId = value;
        if (!string.IsNullOrWhiteSpace(_timeDimensionId))
          _timeFixedValue = null;
      }
    }

    DimensionItemCollection ITimedDimensionHolder.Items
    {
      [DebuggerStepThrough]
      get { return (BasedOnDocument != null ? BasedOnDocument.Document : null) as IDimensionItemsHolder == null ? null : (BasedOnDocument.Document as IDimensionItemsHolder).Items; }
    }

    [DataMember]
    [DefaultValue(null)]
    [CanBeNull]
    public virtual DateTime? TimeFixedValue {
      get { return _timeFixedValue; }
      set {
        _timeFixedValue = value;
        // Assigning null leaves the time dimension id untouched. Only an actual value clears it.
        if (_timeFixedValue.HasValue)
          _timeDimensionId = "";
      }
    }

    [XmlIgnore]
    public EMetricTimeSource MetricTimeSource {
      get {
        // Precedence is a non-blank dimension id, then a fixed value, then load time. A whitespace
        // id with a fixed value therefore reports FixedValue.
        if (!string.IsNullOrWhiteSpace(TimeDimensionId))
          return EMetricTimeSource.RecordField;
        if (TimeFixedValue.HasValue)
          return EMetricTimeSource.FixedValue;
        return EMetricTimeSource.TimeOfDataLoad;
      }
    }

    [DataMember]
    [DefaultValue(true)]
    public bool UseClusteredIndex
    {
      get { return _useClusteredIndex; }
      set { _useClusteredIndex = value; }
    }

    public MetricDimensionItem AddDimensionForItem([NotNull] DimensionItem item)
    {
      if (item == null)
      {
        throw new ArgumentNullException("item");
      }
      // Each added dimension is marked inherited and not pre-aggregated. Ids are not checked for
      // duplicates, so adding the same id twice gives two entries.
      MetricDimensionItem metricDimensionItem = new MetricDimensionItem(item) { Inherited = true, PreAggregate = false };
      Dimensions.Add(metricDimensionItem);
      return metricDimensionItem;
    }

    public bool ContainsDimensionWithId([NotNull] string dimensionId)
    {
      if (dimensionId == null)
      {
        throw new ArgumentNullException("dimensionId");
      }
      // Ids are compared with ordinal, case-sensitive string equality.
      return Enumerable.Any<DimensionItem>(Dimensions, (DimensionItem d) => d.Id == dimensionId);
    }

    public MetricDimensionItem GetDimensionById([NotNull] string dimensionId)
    {
      if (dimensionId == null)
      {
        throw new ArgumentNullException("dimensionId");
      }
      DimensionItem dimensionItem = Enumerable.FirstOrDefault<DimensionItem>(Dimensions, (DimensionItem d) => d.Id == dimensionId);
      // A missing id is an error here. If the first match is not a MetricDimensionItem, the cast
      // on the return throws instead.
      if (dimensionItem == null)
        throw new ArgumentException(string.Format("No dimension with Id '{0}'", dimensionId), "dimensionId");
      return (MetricDimensionItem)dimensionItem;
    }

    public void RemoveDimensionWithId([NotNull] string id)
    {
      if (id == null)
      {
        throw new ArgumentNullException("id");
      }
      DimensionItem element = Enumerable.FirstOrDefault<DimensionItem>(Dimensions, (DimensionItem d) => d.Id == id);
      // An unknown id is ignored silently, and only the first entry with a matching id is removed.
      if (element == null)
        return;
      Dimensions.Remove(element);
    }

    protected override IEnumerable<DocumentReferenceBase> GetUsedDocuments() {
      List<DocumentReferenceBase> references = new List<DocumentReferenceBase>();
      // The source is added even when it is null, so callers may receive a null entry.
      references.Add(BasedOnDocument);
      // Only dimensions that carry a translation table contribute a reference.
      references.AddRange(Enumerable.Select<DimensionItem, DocumentReference<TranslationTable>>(Enumerable.Where<DimensionItem>(Dimensions, (DimensionItem d) => d.TranslationTable != null), (DimensionItem d) => d.TranslationTable));
      return references;
    }
  }
}
