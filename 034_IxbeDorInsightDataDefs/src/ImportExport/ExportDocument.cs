namespace IxbeDor.Insight.DataDefs.ImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Linq;

    using IxbeDor.Insight.Common.Repository;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DataDefs.TranslationTables;

    using Newtonsoft.Json;

    /// <summary>
    /// Exported document.
    /// </summary>
    [DataContract]
    public class ExportDocument
    {
        #region Fields

        /// <summary>
        /// Backing field for Descriptor; the setter stores the value as given, without validation.
        /// </summary>
        private DocumentDescriptor _descriptor;
        private byte[] _data;
        private List<Guid> _references;
        private XElement _document;

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets TranslationTableElements(key is the name of Translation table).
        /// </summary>
        [DataMember]
        public Dictionary<string, List<TranslationTableElement>> TranslationTableElements = new Dictionary<string, List<TranslationTableElement>>();

        #endregion Public Properties

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDocument"/> class.
        /// </summary>
        /// <param name="descriptor">Описатель документа</param>
        /// <param name="data">Данные документа</param>
        /// <param name="references">Идентификаторы документов ссылок.</param>
        public ExportDocument(DocumentDescriptor descriptor, byte[] data, List<Guid> references)
        {
            this.Descriptor = descriptor;
            this.Data = data;
            // A null reference list is replaced with an empty one, so References is never null
            // straight after construction.
            this.References = references ?? new List<Guid>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDocument"/> class.
        /// </summary>
        /// <param name="descriptor">Описатель документа</param>
        /// <param name="references">Идентификаторы документов ссылок.</param>
        public ExportDocument(DocumentDescriptor descriptor, List<Guid> references)
        {
            // Data stays null here; this overload serves documents exported without a payload.
            this.Descriptor = descriptor;
            this.References = references ?? new List<Guid>();
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets or sets Описатель документа
        /// </summary>
        [DataMember]
        public DocumentDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
            set
            {
                _descriptor = value;
            }
        }

        /// <summary>
        /// Gets or sets Данные документа
        /// </summary>
        [JsonIgnore]
        [DataMember(EmitDefaultValue = false)]
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        /// <summary>
        /// Gets or sets Идентификаторы документов ссылок.
        /// </summary>
        [DataMember]
        public List<Guid> References
        {
            get
            {
                return _references;
            }
            // The setter accepts null, so the non-null guarantee from the constructors can be lost
            // after construction.
            set
            {
                _references = value;
            }
        }

        /// <summary>
        /// The document's XML written as an element (separate-files export) in place of Data.
        /// </summary>
        [JsonIgnore]
        [DataMember(Name = "Document", EmitDefaultValue = false)]
        private XElement DocumentXml
        {
            get { return _document; }
            set { _document = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// A container of the document to save: descriptor and data.
        /// </summary>
        public DocumentContainer GetDocumentContainer()
        {
            return new DocumentContainer(Descriptor, Data);
        }

        /// <summary>
        /// Carries the document as XML text instead of Data; null leaves the descriptor only.
        /// </summary>
        public void SetXml(string xml)
        {
            _document = xml == null ? null : XDocument.Parse(xml.Trim('\uFEFF', '\0')).Root;
            _data = null;
        }

        #endregion Public Methods
    }
}
