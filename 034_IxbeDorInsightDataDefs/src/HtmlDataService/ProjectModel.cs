/*
 * A plain data contract with no logic. Every public property is a DataMember, so DataContract
 * serialization writes all of them. No property has an initializer, so a list or object left unset
 * goes out as null rather than empty, and clients must allow for null in each of them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Regression;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// One project as the html and mobile clients read it: ids and versions, settings, and the
    /// definitions of the documents the user may see.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProjectModel
    {
        /// <summary>
        /// Kept as a string, not a Guid, so matching it against Guid ids needs a conversion.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The meta and data versions are separate strings; nothing here relates them or checks
        /// their format.
        /// </summary>
        [DataMember]
        public string MetaVersion { get; set; }

        [DataMember]
        public string DataVersion { get; set; }

        [DataMember]
        public ProjectSettings ProjectSettings { get; set; }

        [DataMember]
        public List<KPISettingDefinition> Metrics { get; set; }

        [DataMember]
        public List<ProcessDefinition> Processes { get; set; }

        [DataMember]
        public List<RecordDefinition> Records { get; set; }

        [DataMember]
        public List<TTDefinition> TranslationTables { get; set; }

        [DataMember]
        public List<BaseAlertDocument> Alerts { get; set; }

        [DataMember]
        public List<RegressionDocument> Regressions { get; set; }

        [DataMember]
        public List<FilterPeerGroupDocument> CustomFilterGroups { get; set; }

        [DataMember]
        public List<SwimlaneGroup> SwimlaneGroups { get; set; }

        [DataMember]
        public List<ProcessFilterDefinition> ProcessFilterDefinitions { get; set; }

        [DataMember]
        public TitleColorList ColorsList { get; set; }

        /// <summary>
        /// The elements are typed by interface, so DataContract serialization can write them only
        /// when their concrete types are known to the serializer; an unknown concrete type makes
        /// serialization fail.
        /// </summary>
        [DataMember]
        public List<IDriverGroup> DriverGroups { get; set; }

        [DataMember]
        public List<ParameterDefinition> Parameters { get; set; }

        [DataMember]
        public LocaleCollection SupportedLocales { get; set; }

        [DataMember]
        public ConfigurationSettings ConfigurationSettings { get; set; }

        [DataMember]
        public GeoDatabaseDocument GeoDatabase { get; set; }
    }
}
