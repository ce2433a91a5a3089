/*
 * Represents a reference to a stored document as a small immutable value made of its Guid, an
 * optional display name and an ObjectType kind. Callers build one from a raw Guid through the
 * per-kind factories, from a loaded document (IIdentifiable), or from a document reference
 * (IDocumentReference or ProjectDocumentReference). The kind is either given by the caller or
 * resolved by the GetObjectType family from a document instance, a CLR type or a category string.
 * When the caller names the kind, the generic Create<T> helpers check that the document or its
 * declared type is the matching class. Equality and hashing look only at the Guid, so the name and
 * kind are carried along but never decide identity.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DataDefs;
    using static IxbeDor.Insight.DataDefs.ArchetypeDataHandlers.DocumentHandler;
    using IxbeDor.Insight.DataDefs.Components.Process;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.MetricGroup;
    using IxbeDor.Insight.DataDefs.Process;
    using Process = IxbeDor.Insight.DataDefs.Process.Process;
    using Newtonsoft.Json;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;

    /// <summary>
    /// Both DataContract and Json.NET serialize the private fields under the names Id, Name and
    /// ObjectType, so the raw name field, which can be null, is what gets written and read back,
    /// not the Name property.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public readonly struct ObjectId : IEquatable<ObjectId>
    {
        #region Fields

        /// <summary>
        /// The only field used for equality and hashing; default(ObjectId) holds Guid.Empty here.
        /// </summary>
        [DataMember(Name = "Id")]
        [JsonProperty(nameof(Id))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid id;

        /// <summary>
        /// Stays null when no name was supplied; readers go through Name, which maps null to an
        /// empty string.
        /// </summary>
        [DataMember(Name = "Name")]
        [JsonProperty(nameof(Name))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        /// <summary>
        /// Not part of equality, so two values with the same Id but different kinds compare equal.
        /// </summary>
        [DataMember(Name = "ObjectType")]
        [JsonProperty(nameof(ObjectType))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ObjectType type;

        #endregion

        #region Type-specific factory methods

        /// <summary>
        /// Each kind below has the same five entry points. A Guid overload performs no check.
        /// IIdentifiable and IDocumentReference overloads validate the runtime or declared type
        /// through Create&lt;T&gt;. Two strongly typed Create overloads rely on their parameter
        /// type to fix the kind and skip that check. A new kind also has to appear in all three
        /// TryGetObjectType methods for the untyped Create overloads to resolve it.
        /// </summary>
        public static ObjectId Record(Guid id, string name = null)
        {
            // No validation: the id and name are stored as given, so Guid.Empty or a null name are
            // accepted.
            return new ObjectId(id, name, ObjectType.Record);
        }

        public static ObjectId Record(IIdentifiable document)
        {
            // Throws ArgumentNullException for a null document and InvalidOperationException when
            // the document is not a RecordDocument or a subclass of it.
            return Create<RecordDocument>(document, ObjectType.Record);
        }

        public static ObjectId Record(IDocumentReference reference)
        {
            // The loaded Document instance is tested against RecordDocument if present; otherwise
            // the declared DocumentType is tested, or else the type registered for the Category.
            return Create<RecordDocument>(reference, ObjectType.Record);
        }

        public static ObjectId Create(RecordDocument document)
        {
            // The cast selects the non-generic Create(IIdentifiable, ObjectType), which only
            // null-checks, since the parameter type already guarantees the class.
            return Create((IIdentifiable)document, ObjectType.Record);
        }

        public static ObjectId Create(IDocumentReference<RecordDocument> reference)
        {
            // The cast selects Create(IDocumentReference, ObjectType), which copies Id and Name
            // without inspecting Document, DocumentType or Category.
            return Create((IDocumentReference)reference, ObjectType.Record);
        }

        public static ObjectId Metric(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.Metric);
        }

        public static ObjectId Metric(IIdentifiable document)
        {
            return Create<Metric>(document, ObjectType.Metric);
        }

        public static ObjectId Metric(IDocumentReference reference)
        {
            return Create<Metric>(reference, ObjectType.Metric);
        }

        public static ObjectId Create(Metric document)
        {
            return Create((IIdentifiable)document, ObjectType.Metric);
        }

        public static ObjectId Create(IDocumentReference<Metric> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.Metric);
        }

        public static ObjectId MetricPool(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.MetricPool);
        }

        public static ObjectId MetricPool(IIdentifiable document)
        {
            // Accepts only a MetricPool instance or subclass; anything else throws
            // InvalidOperationException from Create<T>.
            return Create<MetricPool>(document, ObjectType.MetricPool);
        }

        public static ObjectId MetricPool(IDocumentReference reference)
        {
            return Create<MetricPool>(reference, ObjectType.MetricPool);
        }

        public static ObjectId Create(MetricPool document)
        {
            return Create((IIdentifiable)document, ObjectType.MetricPool);
        }

        public static ObjectId Create(IDocumentReference<MetricPool> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.MetricPool);
        }

        public static ObjectId TranslationTable(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.TranslationTable);
        }

        public static ObjectId TranslationTable(IIdentifiable document)
        {
            return Create<TranslationTable>(document, ObjectType.TranslationTable);
        }

        public static ObjectId TranslationTable(IDocumentReference reference)
        {
            return Create<TranslationTable>(reference, ObjectType.TranslationTable);
        }

        public static ObjectId Create(TranslationTable document)
        {
            return Create((IIdentifiable)document, ObjectType.TranslationTable);
        }

        public static ObjectId Create(IDocumentReference<TranslationTable> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.TranslationTable);
        }

        public static ObjectId Process(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.Process);
        }

        public static ObjectId Process(IIdentifiable document)
        {
            // Process here is the DataDefs document class chosen by the using alias at the top,
            // not System.Diagnostics.Process.
            return Create<Process>(document, ObjectType.Process);
        }

        public static ObjectId Process(IDocumentReference reference)
        {
            return Create<Process>(reference, ObjectType.Process);
        }

        public static ObjectId Create(Process document)
        {
            return Create((IIdentifiable)document, ObjectType.Process);
        }

        public static ObjectId Create(IDocumentReference<Process> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.Process);
        }

        public static ObjectId MetricGroup(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.MetricGroup);
        }

        public static ObjectId MetricGroup(IIdentifiable document)
        {
            // The MetricGroup kind is backed by the MetricGroupDocument class, so that is the type
            // the document must be.
            return Create<MetricGroupDocument>(document, ObjectType.MetricGroup);
        }

        public static ObjectId MetricGroup(IDocumentReference reference)
        {
            return Create<MetricGroupDocument>(reference, ObjectType.MetricGroup);
        }

        public static ObjectId Create(MetricGroupDocument document)
        {
            return Create((IIdentifiable)document, ObjectType.MetricGroup);
        }

        public static ObjectId Create(IDocumentReference<MetricGroupDocument> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.MetricGroup);
        }

        public static ObjectId CustomCalendar(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.CustomCalendar);
        }

        public static ObjectId CustomCalendar(IIdentifiable document)
        {
            // The CustomCalendar kind is backed by the CalendarObject class.
            return Create<CalendarObject>(document, ObjectType.CustomCalendar);
        }

        public static ObjectId CustomCalendar(IDocumentReference reference)
        {
            return Create<CalendarObject>(reference, ObjectType.CustomCalendar);
        }

        public static ObjectId Create(CalendarObject document)
        {
            return Create((IIdentifiable)document, ObjectType.CustomCalendar);
        }

        public static ObjectId Create(IDocumentReference<CalendarObject> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.CustomCalendar);
        }

        public static ObjectId SwimlaneGroup(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.SwimlaneGroup);
        }

        public static ObjectId SwimlaneGroup(IIdentifiable document)
        {
            return Create<SwimlaneGroup>(document, ObjectType.SwimlaneGroup);
        }

        public static ObjectId SwimlaneGroup(IDocumentReference reference)
        {
            return Create<SwimlaneGroup>(reference, ObjectType.SwimlaneGroup);
        }

        public static ObjectId Create(SwimlaneGroup document)
        {
            return Create((IIdentifiable)document, ObjectType.SwimlaneGroup);
        }

        public static ObjectId Create(IDocumentReference<SwimlaneGroup> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.SwimlaneGroup);
        }

        public static ObjectId ProcessFilterDefinition(Guid id, string name = null)
        {
            // Like the other Guid overloads, nothing confirms that a document of this kind exists
            // under id.
            return new ObjectId(id, name, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectId ProcessFilterDefinition(IIdentifiable document)
        {
            return Create<ProcessFilterDefinition>(document, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectId ProcessFilterDefinition(IDocumentReference reference)
        {
            return Create<ProcessFilterDefinition>(reference, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectId Create(ProcessFilterDefinition document)
        {
            return Create((IIdentifiable)document, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectId Create(IDocumentReference<ProcessFilterDefinition> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectId RModel(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.RModel);
        }

        public static ObjectId RModel(IIdentifiable document)
        {
            // Fully qualified because RModel also names the factory methods of this struct.
            return Create<DataDefs.DocumentModels.RModel>(document, ObjectType.RModel);
        }

        public static ObjectId RModel(IDocumentReference reference)
        {
            return Create<DataDefs.DocumentModels.RModel>(reference, ObjectType.RModel);
        }

        public static ObjectId Create(DataDefs.DocumentModels.RModel document)
        {
            return Create((IIdentifiable)document, ObjectType.RModel);
        }

        public static ObjectId Create(IDocumentReference<DataDefs.DocumentModels.RModel> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.RModel);
        }

        public static ObjectId RFunction(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.RFunction);
        }

        public static ObjectId RFunction(IIdentifiable document)
        {
            // Fully qualified for the same reason: RFunction is also a method name inside this
            // struct.
            return Create<DataDefs.DocumentModels.RFunction>(document, ObjectType.RFunction);
        }

        public static ObjectId RFunction(IDocumentReference reference)
        {
            return Create<DataDefs.DocumentModels.RFunction>(reference, ObjectType.RFunction);
        }

        public static ObjectId Create(DataDefs.DocumentModels.RFunction document)
        {
            return Create((IIdentifiable)document, ObjectType.RFunction);
        }

        public static ObjectId Create(IDocumentReference<DataDefs.DocumentModels.RFunction> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.RFunction);
        }

        public static ObjectId DataSourceTable(Guid id, string name = null)
        {
            return new ObjectId(id, name, ObjectType.DataSourceTable);
        }

        public static ObjectId DataSourceTable(IIdentifiable document)
        {
            return Create<DataSourceTable>(document, ObjectType.DataSourceTable);
        }

        public static ObjectId DataSourceTable(IDocumentReference reference)
        {
            return Create<DataSourceTable>(reference, ObjectType.DataSourceTable);
        }

        public static ObjectId Create(DataSourceTable document)
        {
            return Create((IIdentifiable)document, ObjectType.DataSourceTable);
        }

        public static ObjectId Create(IDocumentReference<DataSourceTable> reference)
        {
            return Create((IDocumentReference)reference, ObjectType.DataSourceTable);
        }

        #endregion

        #region GetObjectType methods

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw
        /// CreateUnsupportedException(...) and the compiler treats that path as ending; the message
        /// reads "Unsupported {title}: {value}.".
        /// </summary>
        private static Exception CreateUnsupportedException(string title, object value)
        {
            return new InvalidOperationException($"Unsupported {title}: {value}.");
        }

        /// <summary>
        /// Type patterns are tried in order, so the first listed class that the document is, or
        /// derives from, decides the kind. A null document throws ArgumentNullException instead of
        /// returning false. Any other unmatched type returns false with objectType set to default.
        /// </summary>
        public static bool TryGetObjectType(IIdentifiable document, out ObjectType objectType)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            switch (document)
            {
                case RecordDocument _:
                    objectType = ObjectType.Record;
                    return true;

                case Metric _:
                    objectType = ObjectType.Metric;
                    return true;

                case MetricPool _:
                    objectType = ObjectType.MetricPool;
                    return true;

                case TranslationTable _:
                    objectType = ObjectType.TranslationTable;
                    return true;

                case Process _:
                    objectType = ObjectType.Process;
                    return true;

                case MetricGroupDocument _:
                    objectType = ObjectType.MetricGroup;
                    return true;

                case CalendarObject _:
                    objectType = ObjectType.CustomCalendar;
                    return true;
                case SwimlaneGroup _:
                    objectType = ObjectType.SwimlaneGroup;
                    return true;
                case ProcessFilterDefinition _:
                    objectType = ObjectType.ProcessFilterDefinition;
                    return true;
                case DataDefs.DocumentModels.RModel _:
                    objectType = ObjectType.RModel;
                    return true;
                case DataDefs.DocumentModels.RFunction _:
                    objectType = ObjectType.RFunction;
                    return true;
                case DataSourceTable _:
                    objectType = ObjectType.DataSourceTable;
                    return true;

                default:
                    objectType = default;
                    return false;
            }
        }

        /// <summary>
        /// Nullable wrapper over the out-parameter form: null means the runtime type is
        /// unsupported, while a null document still throws.
        /// </summary>
        public static ObjectType? TryGetObjectType(IIdentifiable document)
        {
            return TryGetObjectType(document, out var type) ? type : default(ObjectType?);
        }

        /// <summary>
        /// The null case is handled inside TryGetObjectType, which throws before document.GetType()
        /// below could be reached with null.
        /// </summary>
        public static ObjectType GetObjectType(IIdentifiable document)
        {
            if (!TryGetObjectType(document, out var type))
                throw CreateUnsupportedException("type of the referenced document", document.GetType());

            return type;
        }

        /// <summary>
        /// Type-based counterpart of the instance switch, checked in the same order. Each
        /// IsAssignableFrom test accepts the listed class itself or any subclass, so a class
        /// derived from Metric yields ObjectType.Metric. A base type or interface of a listed class
        /// does not match, because the test asks whether the listed class can be assigned from
        /// documentType, not the reverse.
        /// </summary>
        public static bool TryGetObjectType(Type documentType, out ObjectType objectType)
        {
            if (documentType == null)
                throw new ArgumentNullException(nameof(documentType));

            if (typeof(RecordDocument).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.Record;
                return true;
            }

            if (typeof(Metric).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.Metric;
                return true;
            }

            if (typeof(MetricPool).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.MetricPool;
                return true;
            }
            
            if (typeof(TranslationTable).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.TranslationTable;
                return true;
            }
            
            if (typeof(Process).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.Process;
                return true;
            }

            if (typeof(MetricGroupDocument).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.MetricGroup;
                return true;
            }

            if (typeof(CalendarObject).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.CustomCalendar;
                return true;
            }

            if (typeof(SwimlaneGroup).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.SwimlaneGroup;
                return true;
            }

            if (typeof(ProcessFilterDefinition).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.ProcessFilterDefinition;
                return true;
            }

            if (typeof(DataDefs.DocumentModels.RModel).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.RModel;
                return true;
            }
            if (typeof(DataDefs.DocumentModels.RFunction).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.RFunction;
                return true;
            }
            if (typeof(DataSourceTable).IsAssignableFrom(documentType))
            {
                objectType = ObjectType.DataSourceTable;
                return true;
            }
            objectType = default;
            return false;
        }

        /// <summary>
        /// Returns null for an unsupported type; a null Type still throws ArgumentNullException.
        /// </summary>
        public static ObjectType? TryGetObjectType(Type documentType)
        {
            return TryGetObjectType(documentType, out var type) ? type : default(ObjectType?);
        }

        /// <summary>
        /// The exception message includes the unsupported Type itself.
        /// </summary>
        public static ObjectType GetObjectType(Type documentType)
        {
            if (!TryGetObjectType(documentType, out var type))
                throw CreateUnsupportedException("type of the referenced document", documentType);

            return type;
        }

        /// <summary>
        /// Maps category strings by exact, case-sensitive comparison. Seven metric categories, such
        /// as "MetricOlap" or "MetricRegression", all collapse to ObjectType.Metric. "Calendar"
        /// maps to CustomCalendar, and the string "CustomCalendar" itself is not recognised. A null
        /// or empty category throws ArgumentNullException; any other unknown string returns false.
        /// </summary>
        public static bool TryGetObjectType(string category, out ObjectType objectType)
        {
            if (string.IsNullOrEmpty(category))
                throw new ArgumentNullException(nameof(category));

            switch (category)
            {
                case "Record":
                    objectType = ObjectType.Record;
                    return true;

                case "Metric":
                case "MetricDerived":
                case "MetricOlap":
                case "MetricPreProcessed":
                case "MetricProcess":
                case "MetricStandard":
                case "MetricRegression":
                    objectType = ObjectType.Metric;
                    return true;

                case "MetricPool":
                    objectType = ObjectType.MetricPool;
                    return true;

                case "TranslationTable":
                    objectType = ObjectType.TranslationTable;
                    return true;
                
                case "Process":
                    objectType = ObjectType.Process;
                    return true;

                case "MetricGroup":
                    objectType = ObjectType.MetricGroup;
                    return true;

                case "Calendar":
                    objectType = ObjectType.CustomCalendar;
                    return true;

                case "SwimlaneGroup":
                    objectType = ObjectType.SwimlaneGroup;
                    return true;

                case "ProcessFilterDefinition":
                    objectType = ObjectType.ProcessFilterDefinition;
                    return true;

                case "RModel":
                    objectType = ObjectType.RModel;
                    return true;

                case "RFunction":
                    objectType = ObjectType.RFunction;
                    return true;

                case "DataSourceTable":
                    objectType = ObjectType.DataSourceTable;
                    return true;

                default:
                    objectType = default;
                    return false;
            }
        }

        /// <summary>
        /// Nullable wrapper: null for an unknown category, but null or empty input still throws.
        /// </summary>
        public static ObjectType? TryGetObjectType(string category)
        {
            return TryGetObjectType(category, out var type) ? type : default(ObjectType?);
        }

        /// <summary>
        /// Unknown categories throw InvalidOperationException with text such as "Unsupported
        /// category: Foo.", while null or empty input raises ArgumentNullException from the Try
        /// call.
        /// </summary>
        public static ObjectType GetObjectType(string category)
        {
            if (!TryGetObjectType(category, out var type))
                throw CreateUnsupportedException(nameof(category), category);

            return type;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the arguments unchanged, and nothing here ties type to any actual document; only
        /// the generic Create&lt;T&gt; helpers perform such a check.
        /// </summary>
        public ObjectId(Guid id, string name, ObjectType type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// Leaves the name null, so Name reads as an empty string.
        /// </summary>
        public ObjectId(Guid id, ObjectType type) : this(id, null, type)
        {
        }
        #endregion

        #region Properties

        public Guid Id => id;

        /// <summary>
        /// Never returns null: a missing name reads as string.Empty, though the field itself keeps
        /// null.
        /// </summary>
        public string Name => name ?? string.Empty;

        public ObjectType ObjectType => type;

        #endregion

        #region Factory methods

        /// <summary>
        /// Trusts objectType completely; the reference's Document, DocumentType and Category are
        /// not consulted.
        /// </summary>
        public static ObjectId Create(IDocumentReference reference, ObjectType objectType)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            return new ObjectId(reference.Id, reference.Name, objectType);
        }

        public static ObjectId Create(IDocumentReference reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // The kind comes first from a loaded Document instance, then from the declared
            // DocumentType, and only then from the Category string. Each GetObjectType throws
            // InvalidOperationException for an unsupported source, and a null or empty Category at
            // the last step throws ArgumentNullException. For example, Document null, DocumentType
            // null and Category "MetricStandard" give ObjectType.Metric.
            var objectType = reference.Document != null
                ? GetObjectType(reference.Document)
                : reference.DocumentType != null
                    ? GetObjectType(reference.DocumentType)
                    : GetObjectType(reference.Category);

            return Create(reference, objectType);
        }

        /// <summary>
        /// The kind comes from the reference's DocumentCategory (see GetObjectType(string)).
        /// </summary>
        public static ObjectId Create(ProjectDocumentReference reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // A null or empty DocumentCategory throws ArgumentNullException naming category, not
            // reference.
            return new ObjectId(reference.DocumentId, reference.DocumentName, GetObjectType(reference.DocumentCategory));
        }

        /// <summary>
        /// Copies Id and Name without checking that the document's class matches objectType.
        /// </summary>
        public static ObjectId Create(IIdentifiable document, ObjectType objectType)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            return new ObjectId(document.Id, document.Name, objectType);
        }

        public static ObjectId Create(IIdentifiable document, string category)
        {
            // The category is resolved before the document is null-checked, so an unsupported
            // category throws InvalidOperationException even when document is null.
            var objectType = GetObjectType(category);
            return Create(document, objectType);
        }

        public static ObjectId Create(IIdentifiable document)
        {
            // The kind comes from the runtime type; a null document throws ArgumentNullException
            // from TryGetObjectType.
            var objectType = GetObjectType(document);
            return Create(document, objectType);
        }

        /// <summary>
        /// Checked path behind the per-kind IIdentifiable factories: T is the class the requested
        /// kind stands for, and a document of another class is rejected with a message naming its
        /// runtime type and that kind.
        /// </summary>
        private static ObjectId Create<T>(IIdentifiable document, ObjectType objectType)
            where T : class
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            if (!(document is T))
            {
                var documentType = document.GetType();
                throw new InvalidOperationException($"Wrong type of the referenced document ({documentType}) for specified object type ({objectType}).");
            }

            return new ObjectId(document.Id, document.Name, objectType);
        }

        /// <summary>
        /// Checked path behind the per-kind IDocumentReference factories; unlike
        /// Create(IDocumentReference, ObjectType), it confirms the reference points at a T before
        /// copying Id and Name.
        /// </summary>
        private static ObjectId Create<T>(IDocumentReference reference, ObjectType objectType)
            where T : class
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // The type to test is the loaded Document's runtime type if present, otherwise the
            // declared DocumentType, otherwise the type that DocumentTypes registers for the
            // Category.
            var documentType = reference.Document != null
                ? reference.Document.GetType()
                : reference.DocumentType ?? DocumentTypes.GetValue(reference.Category).Type;

            // A loaded Document is tested with is T; otherwise T must be assignable from the
            // resolved type, so subclasses of T pass. Example: Metric(reference) with Document and
            // DocumentType both null passes when the category is registered to Metric or a
            // subclass, and throws when it is registered to an unrelated class.
            if (!(reference.Document != null ? reference.Document is T : typeof(T).IsAssignableFrom(documentType)))
            {
                // The wording and the reported value follow DocumentType when it is set and
                // Category otherwise, including when the mismatch was found on a loaded Document.
                var wrongReferenceFormat = reference.DocumentType != null
                    ? "Wrong type of the referenced document ({0}) for specified object type ({1})."
                    : "Wrong category of the referenced document ({0}) for specified object type ({1}).";
                var wrongReference = reference.DocumentType?.ToString() ?? reference.Category;

                throw new InvalidOperationException(string.Format(wrongReferenceFormat, wrongReference, objectType));
            }

            return new ObjectId(reference.Id, reference.Name, objectType);
        }
        #endregion

        #region Public API

        /// <summary>
        /// Returns a copy with the same Id and kind; because equality ignores the name, the result
        /// still equals the original.
        /// </summary>
        public ObjectId WithName(string name)
        {
            return new ObjectId(Id, name, ObjectType);
        }
        #endregion

        #region Object API

        public override bool Equals(object obj)
        {
            // The type pattern fails for null or any non-ObjectId argument, which then returns
            // false.
            return obj is ObjectId id && Equals(id);
        }

        public override int GetHashCode()
        {
            // Hashes only the Guid to stay consistent with Equals, so values that differ only in
            // name or kind are the same key in a dictionary or set.
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // Example: a Metric named Sales renders as "Sales" : Metric (Id = <guid>), and a
            // missing name prints as empty quotes.
            return $"\"{Name}\" : {ObjectType} (Id = {Id})";
        }
        #endregion

        #region IEquatable<ObjectId> API

        public bool Equals(ObjectId other)
        {
            // Only the Guid is compared; name and kind are ignored.
            return other.Id == Id;
        }
        #endregion

        #region Operators

        public static bool operator ==(ObjectId left, ObjectId right)
        {
            // Delegates to Equals(ObjectId), so the operators follow the same Id-only rule.
            return left.Equals(right);
        }

        public static bool operator !=(ObjectId left, ObjectId right)
        {
            return !(left == right);
        }
        #endregion
    }
}
