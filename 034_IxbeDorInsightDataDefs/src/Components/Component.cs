/*
 * Defines a data-bound component: a data definition with series and time settings, plus links to a
 * record component, a parent metric component and a drill source. Setting RecordComponent also
 * points the child back at this component, and IsReference on the contract lets that two-way link
 * serialize as shared references. GetReferences turns the series and time settings into document
 * references for the storage layer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract(IsReference = true)]
    [DisplayName("Component")]
    public class Component : BaseComponent
    {
        /// <summary>
        /// Setting RecordComponent also sets the other component's back-link, but assigning a new
        /// child or null does not clear the old child's back-link.
        /// </summary>
        Component _recordComponent;
        Component _parentMetricComponent;
        Component _drilledFromComponent;

        [HideLevel]
        [DataMember]
        [DisplayName("Data binding")]
        public BaseDataDefinition DataDefinition
        {
            get { return _dataDefinition; }
            set { _dataDefinition = value; }
        }
        /// <summary>
        /// Starts as an empty definition, so the series lookups below work on a fresh component.
        /// The setter accepts null.
        /// </summary>
        private BaseDataDefinition _dataDefinition = new BaseDataDefinition();

        [DisplayName("Records")]
        [DataMember]
        [Browsable(false)]
        public Component RecordComponent
        {
            get { return _recordComponent; }
            set
            {
                _recordComponent = value;
                if (_recordComponent != null)
                {
                    // Writes the field directly rather than going through the
                    // ParentMetricComponent setter.
                    _recordComponent._parentMetricComponent = this;
                }
            }
        }

        [Browsable(false)]
        [DataMember]
        [XmlIgnore]
        public Component ParentMetricComponent
        {
            get { return _parentMetricComponent; }
            set
            {
                _parentMetricComponent = value;
            }
        }

        [DataMember]
        [Browsable(false)]
        public Component DrilledFromComponent
        {
            get { return _drilledFromComponent; }
            set { _drilledFromComponent = value; }
        }

        public bool IsTimeDimension(string dimensionId)
        {
            // False when the lookup finds no drill-down or a drill-down of another kind.
            return DataDefinition.FindDrillDown(dimensionId) is TimeDrillDown;
        }

        public string[] GetLabelTemplateItems()
        {
            return new[] { Id.ToString() };
        }

        public string[] GetLabelViewTemplate()
        {
            // For example, with no series the result is { "", Name }. Otherwise the first element
            // is the first series' caption.
            var countOfSeries = DataDefinition.Series.Count;

            return new[]
            {
                countOfSeries > 0 ? DataDefinition.Series[0].Appearance.Caption : "",
                Name
            };
        }
        #region DocumentBuilderBase implementation


        public override IEnumerable<DocumentReferenceInfo> GetReferences()
        {
            var references = new List<DocumentReferenceInfo>();
            // Only the first RecordSeries yields a reference. Later record series are skipped even
            // if they point at other records.
            var firstRecord = false;
            foreach (var series in DataDefinition.Series)
            {
                DocumentReferenceInfo info = null;
                // Branch order matters: a series matching an earlier branch never reaches a later
                // one.
                if (series is TTSeries)
                {
                    info = new DocumentReferenceInfo(((TTSeries) series).TranslationTable)
                    {
                        Comment = "TTSeries"
                    };
                }
                else if (series.GetType() == typeof(MetricSeries))
                {
                    info = new DocumentReferenceInfo(((MetricSeries) series).Metric)
                    {
                        Comment = "MetricSeries"
                    };
                }
                else if (series is RecordSeries)
                {
                    if (!firstRecord)
                    {
                        info = new DocumentReferenceInfo(((RecordSeries) series).Record)
                        {
                            Comment = "RecordSeries"
                        };
                        firstRecord = true;
                    }
                }
                if (info != null)
                {
                    // Series references are tagged as mappings and keyed by this component's Id.
                    // The time settings reference below gets neither tag.
                    info.PartType = EPartType.Mapping;
                    info.DocumentPart = Id.ToString();
                    references.Add(info);
                }
            }

            // Added only when a time metric id is set, in addition to any series references.
            if (DataDefinition.TimeSettings.MetricId != Guid.Empty)
            {
                references.Add(new DocumentReferenceInfo(DataDefinition.TimeSettings.Metric) { Comment = "Time settings" });
            }

            return references;
        }

        #endregion
    }
}
