/*
 * Extends the base contracts with derived types that add members, forming the chains Session to
 * NumberedSession to Session121 to Session20, Field to ValidatedField to Field121, Document to
 * Document20 and Page to Page20. A derived instance inherits every base DataMember, so a later
 * type carries all earlier members too. Publish, with Publish2002 and Publish2100 beneath it,
 * stands apart from the session graph and holds a batch class with its document classes and their
 * field names.
 */
using System;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Storage;
using System.Runtime.Serialization;

namespace PADService
{
    #region ValidatedField class
    [Serializable]
    [DataContractAttribute]
    public class ValidatedField : Field {

        /// <summary>
        /// DataContractSerializer creates objects without calling constructors, so code placed here
        /// would not run during deserialization.
        /// </summary>
        public ValidatedField() {
        }

        /// <summary>
        /// Nullable, so an unset value stays null and is kept apart from false.
        /// </summary>
        [DataMember]
        public Boolean? IsValid { get; set; }

    }
    #endregion

    #region NumberedSession class
    [Serializable]
    [DataContractAttribute]
    public class NumberedSession : Session {

        [DataMember]
        public Int32 SessionNumber { get; set; }
        [DataMember]
        public Boolean ChangedFieldsOnly { get; set; }
        [DataMember]
        public String KTMVersion { get; set; }
        [DataMember]
        public String KCVersion { get; set; }
        [DataMember]
        public String WFAVersion { get; set; }
    }
    #endregion

    #region Field121 class
    [Serializable]
    [DataContractAttribute]
    public class Field121 : ValidatedField {

        public Field121() {
        }

        [DataMember]
        public Boolean? UserChanged { get; set; }
    }
    #endregion

    #region Session121 class
    [Serializable]
    [DataContractAttribute]
    public class Session121 : NumberedSession {

        /// <summary>
        /// Typed as Field121 rather than Field, so each batch field here carries IsValid and
        /// UserChanged.
        /// </summary>
        [DataMember]
        public Field121[] BatchFields { get; set; }
        [DataMember]
        public String CurrentState { get; set; }

    }
    #endregion

    #region Document20 class
    [Serializable]
    [DataContractAttribute]
    public class Document20 : Document {
        /// <summary>
        /// Nullable, so a missing processing time stays null rather than becoming 0.
        /// </summary>
        [DataMember]
        public Int32? ProcessingTime { get; set; }
    }
    #endregion

    #region Page20 class
    [Serializable]
    [DataContractAttribute]
    public class Page20 : Page {
        [DataMember]
        public String PageGUID { get; set; }
        [DataMember]
        public String QC_LaterDigitalSignature { get; set; }
    }
    #endregion

    #region DocumentClass class
    [Serializable]
    [DataContractAttribute]
    public class DocumentClass {
        [DataMember]
        public string Class { get; set; }

        [DataMember]
        public string[] Fields { get; set; }
    }
    #endregion

    #region Publish class
    /// <summary>
    /// The KnownType entries let a Publish2002 or Publish2100 be deserialized where a Publish is
    /// declared.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    [KnownType(typeof(DocumentClass))]
    [KnownType(typeof(Publish))]
    [KnownType(typeof(Publish2002))]
    [KnownType(typeof(Publish2100))]
    public class Publish {

        [DataMember]
        public Guid Guid { get; set; }
        [DataMember]
        public String BatchClass { get; set; }

        [DataMember]
        public DocumentClass[] Classes { get; set; }
    }
    #endregion

    #region Session20 class
    [Serializable]
    [DataContractAttribute]
    public class Session20 : Session121 {
        /// <summary>
        /// Nothing in this code links PublishGuid to any Publish.Guid; matching them is left to the
        /// code that uses these types.
        /// </summary>
        [DataMember]
        public Guid PublishGuid { get; set; }
    }
    #endregion

    #region Publish2002 class
    [Serializable]
    [DataContractAttribute]
    public class Publish2002 : Publish {
        [DataMember]
        public Boolean WFAOnBatchDelete { get; set; }
    }
    #endregion

    #region Publish2100 class
    [Serializable]
    [DataContractAttribute]
    public class Publish2100 : Publish2002 {

        [DataMember]
        public String[] Queues { get; set; }
        [DataMember]
        public String[] FolderClassName { get; set; }
        [DataMember]
        public String[] FieldTypeName { get; set; }
        [DataMember]
        public String[] AssignedUsers { get; set; }
        [DataMember]
        public String[] AssignedGroups { get; set; }
    }
    #endregion

}
