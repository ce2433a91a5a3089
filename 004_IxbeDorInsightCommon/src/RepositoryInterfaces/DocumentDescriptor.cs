/*
 * Describes a document by its Guid id, parent id, category, name, owner, description, change time
 * and "new" flag, together with a list of named attributes. Each attribute can be tied to a
 * document part. AddAttribute creates or overwrites an attribute by name, AddAttributes appends a
 * batch, and FindAttribute or FindAttributes look attributes up by name and part. Equality and
 * hash code depend on the id alone, and Clone copies the scalar fields but hands the same
 * attribute list to the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    /// <summary>Descriptor for documents. Document descriptors are transfer by wire, 
    /// whilst document bodies are not. each custom metadata is represented
    /// by a document attribute.</summary>
    [DataContract, JsonIncludeType]
    [Serializable]
    public class DocumentDescriptor : IDocumentIdentificator, IIdentifiable, IDocumentMarker, ICloneable
    {
        /// <summary>
        /// The id alone decides Equals and GetHashCode.
        /// </summary>
        private Guid _key;
        private string _documentCategory = String.Empty;
        private bool _isNew;
        private DateTime _lastChangedTime;
        private string _name = String.Empty;
        private string _documentDescription;
        private Guid _parentId = Guid.Empty;
        /// <summary>
        /// Starts empty but can become null through the Attributes setter; the methods below that
        /// add attributes check for that and recreate the list.
        /// </summary>
        private List<DocumentAttribute> _attributes = new List<DocumentAttribute>();

        /// <summary>
        /// Leaves Id as Guid.Empty and IsNew false.
        /// </summary>
        public DocumentDescriptor()
        {
        }

        /// <summary>
        /// Generates a fresh id and marks the descriptor as new.
        /// </summary>
        public DocumentDescriptor(string category)
            : this(Guid.NewGuid(), category, true)
        {
        }


        /// <summary>
        /// Used for an existing document: IsNew is false.
        /// </summary>
        public DocumentDescriptor(Guid id, string category)
            : this(id, category, false)
        {
        }

        public DocumentDescriptor(Guid id, string category, bool idNew)
        {
            _key = id;
            _documentCategory = category;
            _name = "";
            _isNew = idNew;
        }

        public DocumentDescriptor(Guid id, string category, string name, bool isNew)
        {
            _key = id;
            _documentCategory = category;
            _name = name;
            _isNew = isNew;
        }

        public DocumentDescriptor(Guid id, string category, string name, bool isNew, Guid parentId) : this(id, category, name, isNew)
        {
            _parentId = parentId;
        }

        [DataMember]
        public List<DocumentAttribute> Attributes
        {
            get
            {
                return _attributes;
            }

            set
            {
                _attributes = value;
            }

        }

        /// <summary>
        /// Clears the list in place, so a clone that shares this list loses its attributes too.
        /// </summary>
        public void ClearAttributes()
        {
            if (_attributes != null)
            {
                _attributes.Clear();
            }
        }

        /// <summary>
        /// Matches by name only, with a case-sensitive comparison, so an existing attribute of that
        /// name gets both the new value and the new part, even if it had a different part.
        /// </summary>
        public DocumentAttribute AddAttribute(string attributeName, string value, string documentPath)
        {
            if (Attributes == null)
            {
                _attributes = new List<DocumentAttribute>();
            }
            var attribute =
                _attributes
                    .Where(attr => attr.Name.Equals(attributeName))
                    .FirstOrDefault();
            if (attribute == null)
            {
                attribute = new DocumentAttribute(this, attributeName)
                {
                    Value = value,
                    DocumentPart = documentPath
                };
                _attributes.Add(attribute);
            }
            else
            {
                attribute.Value = value;
                attribute.DocumentPart = documentPath;
            }

            return attribute;
        }

        public void AddAttributes(IEnumerable<DocumentAttribute> attributes)
        {
            if (Attributes == null)
            {
                _attributes = new List<DocumentAttribute>();
            }
            foreach (var attribute in attributes)
            {
                // Each attribute is re-pointed at this descriptor and appended without a check for
                // duplicate names.
                attribute.Descriptor = this;
                _attributes.Add(attribute);
            }
        }

        /// <summary>
        /// Find attribute by documentPart. Attributes should be loaded first
        /// </summary>
        /// <param name="attributeName">name of attribute to find</param>
        /// <param name="documentPart">document part</param>
        /// <returns></returns>
        public DocumentAttribute FindAttribute(string attributeName, string documentPart = null)
        {
            if (attributeName == null)
            {
                throw new ArgumentNullException("attributeName");
            }

            if (Attributes == null)
            {
                throw new NotSupportedException("Attributes are not loaded");
            }

            foreach (var attribute in Attributes)
            {
                if (attribute.Name == attributeName)
                {
                    // A match needs the same case-sensitive name and either an equal part, or an
                    // attribute part that is null or empty while the requested part is null or
                    // whitespace; e.g. part "" with request null matches, but part "p1" with
                    // request null does not. The first match in list order wins.
                    if ( attribute.DocumentPart==documentPart || 
                        (string.IsNullOrEmpty(attribute.DocumentPart)
                        && string.IsNullOrWhiteSpace(documentPart)) )
                    return attribute;
                }
            }

            return null;

        }

        /// <summary>
        /// Find attributes by name. Attributes must be loaded first
        /// </summary>
        /// <param name="attributeName">name of attribute to find</param>
        /// <returns></returns>
        public IEnumerable<DocumentAttribute> FindAttributes(string attributeName)
        {
            if (attributeName == null)
            {
                throw new ArgumentNullException("attributeName");
            }
            // Returns a new list with every attribute of that name, whatever its part; the list is
            // empty when none match.
            return Attributes.FindAll(a => a.Name == attributeName);
        }

        [DataMember]
        public Guid Id
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        [DataMember]
        public Guid ParentId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
            }
        }

        /// <summary>
        /// Left out of the serialized form while null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string OwnerId { get; set; }

        [DataMember]
        public string Category
        {
            get
            {
                return _documentCategory;
            }
            set
            {
                _documentCategory = value;
            }
        }

        /// <summary>
        /// False is not written, and a missing value reads back as false.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        }

        /// <summary>
        /// An unset DateTime is not written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime LastChangedTime
        {
            get
            {
                return _lastChangedTime;
            }
            set
            {
                _lastChangedTime = value;
            }
        }
        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string DocumentDescription
        {
            get
            {
                return _documentDescription;
            }

            set
            {
                _documentDescription = value;
            }
        }

        public override string ToString()
        {
            return _name;
        }

        public override int GetHashCode()
        {
            return _key.GetHashCode();
        }

        ///<summary><para>Makes a copy of an existing object. This method is unsafe, newly created object will share mutable fields with the original one</para></summary>
        public DocumentDescriptor Clone()
        {
            // Copies Id, Category, Name, IsNew, DocumentDescription and ParentId. OwnerId and
            // LastChangedTime keep their defaults, and the attribute objects still point to this
            // descriptor.
            return new DocumentDescriptor(this.Id, this.Category, this.Name, this.IsNew)
            {
                DocumentDescription = this.DocumentDescription,
                ParentId = this.ParentId,
                Attributes = this.Attributes
            };
        }

        /// <summary>
        /// The ICloneable form returns the same copy as the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Compares actual document descriptor with the given object
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // This is a reference check, a shortcut for the same instance.
            if (this == obj)
            {
                return true;
            }
            var descriptor = obj as DocumentDescriptor;
            if (descriptor == null)
            {
                return false;
            }
            // The Guids are compared by value, so two descriptors with the same Id are equal even
            // if every other field differs.
            if (!Equals(_key, descriptor._key))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns defaultValue only when no attribute matches; a matching attribute's value is
        /// returned even when it is null.
        /// </summary>
        public string GetAttributeValue(string name, string documentPartName, string defaultValue = null)
        {
            DocumentAttribute tempAttribute = FindAttribute(name, documentPartName);
            return tempAttribute == null ? defaultValue : tempAttribute.Value;
        }
    }
}
