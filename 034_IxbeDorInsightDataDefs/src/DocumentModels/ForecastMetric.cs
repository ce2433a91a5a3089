/*
 * ForecastMetric describes a neural-network forecast of a standard metric: layer kinds, hidden
 * layers, epoch count, learning rate, forecast gap, training and forecast windows, and regressors.
 * Time dimension, DB mapping and result format are not stored; they are read from the loaded base
 * metric, and their setters discard values. Before save, ForecastDocumentBuilder fills
 * StorageSettings and builds an error metric that squares the base value minus the forecast. After
 * save, the builder stores that error metric.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;

#endregion

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Forecast metric definition
    /// </summary>
    [Serializable]
    [KnownType(typeof (DocumentReference < ForecastMetric >))]
    [XmlRoot("Metric")]
    [XmlInclude(typeof (DocumentReference < DerivedMetric >))]
    [KnownType(typeof (DocumentReference < StandardMetric >))]
    [XmlInclude(typeof (DocumentReference < StandardMetric >))]
    [DAL.DocumentSerialization(DocumentSerializationEngine.Xml, CanSaveData = true,
        Category = "MetricForecast",
        DocumentType = EDocumentType.Data,
        DocumentBuilder = typeof (ForecastDocumentBuilder))]
    [DataContract]
    [KnownType(typeof (DocumentReference < DerivedMetric >))]
    [XmlInclude(typeof (DocumentReference < ForecastMetric >))]
    public class ForecastMetric : Metric, IStorableDocument, IDBMappingDocument, ITimedDimensionHolder, IDimensionItemsHolder,
                                  IDBName, IIdentifiable, IDocumentMarker
    {
        #region Constants and Fields

        /// <summary>
        /// This list is empty when the parameterless constructor is used; the (id, name)
        /// constructor adds one default hidden layer.
        /// </summary>
        private List < HiddenLayer > _hiddenLayers = new List < HiddenLayer >();

        /// <summary>
        /// The builder sets this before save. If it is null or cannot be loaded from storage, a new
        /// derived metric named Name plus "_Error" with a Number format is created and referenced
        /// here.
        /// </summary>
        private DocumentReference < DerivedMetric > _errorMetric;

        /// <summary>
        /// Each default here matches the DefaultValue attribute on its property. The XML serializer
        /// omits a value equal to DefaultValue, so on reading the value falls back to this
        /// initializer, and the two must change together.
        /// </summary>
        private int _epochNumber = 500;

        private int _forecastGap = 10;

        /// <summary>
        /// The default forecast window covers the last 5 intervals, while the default training
        /// window uses all data.
        /// </summary>
        private ForecastWindow _forecastWindow = new LastIntervalsForecastWindow { IntervalsCount = 5 };

        private bool _independentDimensions;

        private ENeuronLayer _inputLayerKind = ENeuronLayer.Linear;

        private int _learningRate = 20;

        private ENeuronLayer _outputLayerKind = ENeuronLayer.Sigmoid;

        private List < Regressor > _regressors = new List < Regressor >();

        /// <summary>
        /// This is null until the builder runs before save. It then holds the base metric's
        /// settings, or new ones, with SaveToMetricsMart set to Save.
        /// </summary>
        private DocumentStorageSettings _storage;

        /// <summary>
        /// There is no DefaultValue attribute, so the XML attribute is always written, including 0.
        /// </summary>
        private int _testIntervalCount;

        private TrainingWindow _trainingWindow = new AllDataTrainingWindow();

        #endregion



        #region Constructors and Destructors

        public ForecastMetric()
        {
        }

        /// <summary>
        /// Only this constructor seeds a hidden layer, so a metric created here starts with one
        /// default layer.
        /// </summary>
        public ForecastMetric(Guid id, string name)
        {
            Id = id;
            Name = name;
            _hiddenLayers.Add(new HiddenLayer());
        }

        #endregion



        #region Public Properties

        public override EKPIKind MetricKind
        {
            get { return EKPIKind.Forecast; }
        }

        [XmlIgnore]
        public DimensionItemCollection Items
        {
            get { return Dimensions; }
        }

        /// <summary>
        /// Through the interface, Items returns the same Dimensions collection and ignores
        /// assignments, so callers must edit the collection in place.
        /// </summary>
        [XmlIgnore]
        DimensionItemCollection IDimensionItemsHolder.Items
        {
            get { return Dimensions; }
            set { }
        }

        /// <summary>
        /// Holds reference to the error metric
        /// </summary>
        [DataMember]
        public DocumentReference < DerivedMetric > ErrorMetric
        {
            get { return _errorMetric; }
            set { _errorMetric = value; }
        }

        [DataMember]
        public List < Regressor > Regressors
        {
            get { return _regressors; }
            set { _regressors = value; }
        }

        /// <summary>
        /// Defines TestIntervalCount property field
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int TestIntervalCount
        {
            get { return _testIntervalCount; }
            set { _testIntervalCount = value; }
        }

        [DataMember]
        public TrainingWindow TrainingWindow
        {
            get { return _trainingWindow; }
            set { _trainingWindow = value; }
        }

        [DataMember]
        public ForecastWindow ForecastWindow
        {
            get { return _forecastWindow; }
            set { _forecastWindow = value; }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(500)]
        public int EpochNumber
        {
            get { return _epochNumber; }
            set { _epochNumber = value; }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(20)]
        public int LearningRate
        {
            get { return _learningRate; }
            set { _learningRate = value; }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(10)]
        public int ForecastGap
        {
            get { return _forecastGap; }
            set { _forecastGap = value; }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(ENeuronLayer.Linear)]
        public ENeuronLayer InputLayerKind
        {
            get { return _inputLayerKind; }
            set { _inputLayerKind = value; }
        }

        [DataMember]
        [XmlAttribute]
        [DefaultValue(ENeuronLayer.Sigmoid)]
        public ENeuronLayer OutputLayerKind
        {
            get { return _outputLayerKind; }
            set { _outputLayerKind = value; }
        }

        [DataMember]
        public List < HiddenLayer > HiddenLayers
        {
            get { return _hiddenLayers; }
            set { _hiddenLayers = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IndependentDimensions
        {
            get { return _independentDimensions; }
            set { _independentDimensions = value; }
        }

        /// <summary>
        /// This is the standard metric being forecast. It is the first operand of the builder's
        /// error expression, and it supplies the time dimension, DB mapping, result format and
        /// storage settings.
        /// </summary>
        [DataMember]
        [XmlElement(ElementName = "BasedOnDocument_Metric",
            Type = typeof (DocumentReference < StandardMetric >))]
        public DocumentReference < StandardMetric > BasedOnDocument { get; set; }

        /// <summary>
        /// This is null when there is no reference or its Document is null, which makes every
        /// read-through property below return null.
        /// </summary>
        [XmlIgnore]
        private StandardMetric BasedOnMetric
        {
            get { return BasedOnDocument == null ? null : BasedOnDocument.Document; }
        }

        [XmlIgnore]
        public override string TimeDimensionId
        {
            get { return BasedOnMetric == null ? null : BasedOnMetric.TimeDimensionId; }
        }

        [DataMember]
        public DocumentStorageSettings StorageSettings
        {
            get { return _storage; }
            set { _storage = value; }
        }

        #region IDBMappingDocument Members

        /// <summary>
        /// The mapping comes from the base metric, so the forecast uses its table mapping. The
        /// setter ignores values, and XmlIgnore keeps the property out of the XML.
        /// </summary>
        [XmlIgnore]
        public DBMapping DBMapping
        {
            get { return BasedOnMetric == null ? null : BasedOnMetric.DBMapping; }
            set { }
        }

        #endregion

        #region IDBMappingDocument Members

        /// <summary>
        /// This is fixed false, as are RebuildIndexes and IsDirectQuery; the IsDirectQuery setter
        /// discards values.
        /// </summary>
        [XmlIgnore]
        public bool IsInsertSelectQuery
        {
            get { return false; }
        }

        /// <summary>
        /// Stored rows follow the storage settings; without them the metric is calculated on demand.
        /// </summary>
        EEventSavingMode IDBMappingDocument.SaveEventToRepository => StorageSettings == null ? EEventSavingMode.OnDemand : StorageSettings.SaveToMetricsMart;

        bool IDBMappingDocument.RebuildIndexes => false;

        [XmlIgnore]
        public bool IsDirectQuery
        {
            get { return false; }
            set { }
        }

        #endregion



        #region Abstract Methods


        /// <summary>
        /// The format follows the base metric's format. Values set here are discarded, and the
        /// property is neither XML-serialized nor a data member.
        /// </summary>
        [XmlIgnore]
        public override InsightObjectReference<Format> ResultFormat
        {
            get { return BasedOnMetric == null ? null : BasedOnMetric.ResultFormat; }
            set { }
        }

        #endregion

        #endregion
    }
}
