/*
 * Holds project-wide settings as one repository document, marked IsSingleton and serialized as XML
 * under the ProjectSettings category with an empty builder. The properties carry DisplayName,
 * Category and Description attributes for display in a property grid. The class itself only stores
 * the values, without parsing or validating them.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.Common;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "ProjectSettings", IsSingleton = true, DocumentBuilder = typeof(EmptyDocumentBuilder))]
    public class ProjectSettings : DocumentBase
    {
        /// <summary>
        /// Leaves Id, OwnerId and Name unset, as needed when a serializer creates the object and
        /// then fills it.
        /// </summary>
        public ProjectSettings()
        {
        }

        public ProjectSettings(bool isNew, IDocumentStorage storage)
        {
            // Only a new instance receives an identity: a fresh random Id, a fixed OwnerId and the
            // name "ProjectSettings". When isNew is false, nothing is set.
            if (isNew)
            {
                Id = Guid.NewGuid();
                OwnerId = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}";
                Name = "ProjectSettings"; 
            }
        }

        [DataMember]
        [DisplayName("Insight project display name")]
        [Category("Insight Project Settings")]
        [Description("Allows you to define Insight project display name")]
        public String AnalyticProjectName { get; set; }

        [DataMember]
        [DisplayName("Insight project version")]
        [Category("Insight Project Settings")]
        [Description("Allows you to define Insight project version")]
        public String AnalyticProjectVersion { get; set; }

        [DataMember]
        [DisplayName("Insight project source folder")]
        [Category("Insight Project Settings")]
        [Description("Allows you to define Insight project folder for export/import directly to this folder")]
        public String AnalyticProjectSourceFolder { get; set; }

        [DataMember]
        [DisplayName("Support new Insight versions")]
        [Category("Insight Project Settings")]
        [Description("If selected, the current project can be updated to all new Insight versions. If not selected, the project can be used on current version of Insight and all Fix Packs for it.")]
        public bool SupportNewInsightVersions { get; set; }

        /// <summary>
        /// Kept as raw text; the comma splitting and four-part version format described in the
        /// attribute are not parsed here.
        /// </summary>
        [DataMember]
        [DisplayName("Supported Insight versions")]
        [Category("Insight Project Settings")]
        [Description("You can enter multiple Insight versions separated with comma. Each version contains four numbers (major and minor release, Service Pack number, Fix Pack number). For example: 6.0.0.2, 6.0.0.3, 6.1.0.0.")]
        public String SupportedInsightVersions { get; set; }

        /// <summary>
        /// Excluded from XML but still a data member, so it travels through data contract
        /// serialization and is lost when the document is written as XML.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public bool CanExportToSourceFolder { get; set; }

    }
}
