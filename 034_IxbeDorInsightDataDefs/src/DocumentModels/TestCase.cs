/*
 * Records a captured request as a test case document. It holds where the request came from
 * (source, kind, application, request source, view and component), the request object itself, user
 * filters keyed by filter reference, a title and a comment. The public constants feed the
 * DisplayName and Description attributes, which must take compile-time constants, and other code
 * can reuse them. Because Request is typed object, the XmlInclude and KnownType attributes name
 * the concrete types the XML and data contract serializers accept for it. Creation goes through
 * TestCaseBuilder and removal through TestCaseRemovalRule, both named in DocumentSerialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;
using KnownTypeAttribute = System.Runtime.Serialization.KnownTypeAttribute;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DocumentSerialization(DocumentSerializationEngine.Xml,
        Category = nameof(TestCase),
        DocumentBuilder = typeof(TestCaseBuilder),
        RemovalRule = typeof(TestCaseRemovalRule),
        DocumentType = EDocumentType.Data,
        CanSaveData = false)]
    [XmlInclude(typeof(DataRequestConfiguration))]
    [XmlInclude(typeof(ProcessConfiguration))]
    [XmlInclude(typeof(MapParameter))]
    [DataContract(IsReference = true)]
    [KnownType(typeof(DataRequestConfiguration))]
    [KnownType(typeof(ProcessConfiguration))]
    [KnownType(typeof(MapParameter))]
    public sealed class TestCase : RepositoryDocument
    {
        public const string SourceDisplayName = "Source";
        public const string SourceDescription = "Type of the request";

        public const string KindDisplayName = "Type";
        public const string KindDescription = "The Test Case type that can either be default or current.";

        public const string RequestSourceDisplayName = "Request source";
        public const string RequestSourceDescription = "Subsystem of the application that triggered a request.";

        public const string RequestTitleDisplayName = "Request title";
        public const string RequestTitleDescription = "Title for the request.";

        public const string ApplicationTypeDisplayName = "Application";
        public const string ApplicationTypeDescription = "Application that triggered a request.";

        public const string ViewDisplayName = "View";
        public const string ViewDescription = "Name of the View.";

        public const string ComponentDisplayName = "Component";
        public const string ComponentDescription = "Component name.";

        public const string ComponentTypeDisplayName = "Component type";
        public const string ComponentTypeDescription = "Component that is used in the Test Case.";

        public const string RequestDisplayName = "Request data";
        public const string RequestDescription = "Request for the Test Case.";

        public const string CommentDisplayName = "Comment";
        public const string CommentDescription = "Comment for the Test Case.";

        public const string UserFiltersDisplayName = "User filters";
        public const string UserFiltersDescription = "User filters applied to the request.";

        /// <summary>
        /// Maps each filter reference to a list of strings; the property setter turns a null
        /// assignment into a new empty dictionary.
        /// </summary>
        private SerializableDictionary<DocumentReference<Filter>, List<string>> userFilters = new SerializableDictionary<DocumentReference<Filter>, List<string>>();

        private string requestTitle;

        private string comment;

        [DataMember]
        [DisplayName(SourceDisplayName)]
        [Description(SourceDescription)]
        public TestCaseSource Source { get; set; }

        [DataMember]
        [DisplayName(KindDisplayName)]
        [Description(KindDescription)]
        public TestCaseKind Kind { get; set; }

        [DataMember]
        [DisplayName(ApplicationTypeDisplayName)]
        [Description(ApplicationTypeDescription)]
        public EApplicationType ApplicatioinType { get; set; }

        [DataMember]
        [DisplayName(RequestSourceDisplayName)]
        [Description(RequestSourceDescription)]
        public EDataRequestSource RequestSource { get; set; }

        [DataMember]
        [DisplayName(RequestTitleDisplayName)]
        [Description(RequestTitleDescription)]
        public string RequestTitle
        {
            // Null is stored as set but read as an empty string, so ToString and other callers get
            // text.
            get { return requestTitle ?? string.Empty; }
            set { requestTitle = value; }
        }

        [DataMember]
        [DisplayName(ViewDisplayName)]
        [Description(ViewDescription)]
        public Guid? ViewId { get; set; }

        [DataMember]
        [DisplayName(ComponentDisplayName)]
        [Description(ComponentDescription)]
        public Guid? ComponentId { get; set; }

        [DataMember]
        [DisplayName(ComponentTypeDisplayName)]
        [Description(ComponentTypeDescription)]
        public EComponentType? ComponentType { get; set; }

        /// <summary>
        /// Values of DataRequestConfiguration, ProcessConfiguration or MapParameter round-trip
        /// through both serializers; a runtime type the serializers do not know fails
        /// serialization.
        /// </summary>
        [DataMember]
        [DisplayName(RequestDisplayName)]
        [Description(RequestDescription)]
        public object Request { get; set; }

        /// <summary>
        /// Has no DataMember and is XML-ignored, so neither serializer writes it and it exists only
        /// in memory.
        /// </summary>
        [XmlIgnore]
        public object Response { get; set; }

        /// <summary>
        /// Written by data contract serialization but skipped by XML serialization, so a copy read
        /// back from XML has an empty Comment.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [DisplayName(CommentDisplayName)]
        [Description(CommentDescription)]
        [CustomEditor(EPropertyGridEditorType.Text)]
        public string Comment
        {
            get { return comment ?? string.Empty; }
            set { comment = value; }
        }

        [DataMember]
        [DisplayName(UserFiltersDisplayName)]
        [Description(UserFiltersDescription)]
        public SerializableDictionary<DocumentReference<Filter>, List<string>> UserFilters
        {
            get { return userFilters; }
            set { userFilters = value ?? new SerializableDictionary<DocumentReference<Filter>, List<string>>(); }
        }

        /// <summary>
        /// Yields text of the form "title" Source::Kind, application::request source::component
        /// type, {id}, with the B format wrapping the Guid in braces. A null ComponentType prints
        /// as empty text between the last separators.
        /// </summary>
        public override string ToString() =>
            $"\"{RequestTitle.Or(Name)}\" {Source}::{Kind}, {ApplicatioinType}::{RequestSource}::{ComponentType}, {Id:B}";
    }
}
