/*
 * Builds, once per process in the static constructor, a registry of document types found by
 * reflection in the executing assembly, reading each type's settings from its
 * DocumentSerializationAttribute and linking the entries into a tree through base and public
 * nested types. From that tree it picks one representative type per category and builds the maps
 * for types carrying LightDocumentAttribute, each tied to a registered main type. Static lookups
 * then resolve settings by type or by category string. An instance builds and caches one XML or
 * data-contract serializer per document type and uses it to turn a stored container back into a
 * document, overwriting name and ids from the container's descriptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.ArchetypeDataHandlers
{
	/// <summary>
	/// The static maps are shared by the whole process and are complete before any member runs;
	/// each instance only owns its serializer cache, so two handlers build separate serializers for
	/// the same type.
	/// </summary>
	public class DocumentHandler
	{
		/// <summary>
		/// Equality and hashing go by Type alone, so two infos for the same type compare equal even
		/// when their settings differ; the static constructor relies on this in Contains and
		/// IndexOf when it swaps entries.
		/// </summary>
		public class DocumentAccessInfo
		{
			private readonly DocumentSerializationEngine _engine;
			private readonly string _category;
			private readonly string _groupCategory;
			private readonly bool _cacheInHandler;
			private readonly Type _documentBuilder;
			private readonly Type _typeForSerrialization;
			private readonly Type _removalRuleType;
			private readonly Type _type;
			private readonly EDocumentType _documentType;
			private readonly List<DocumentAccessInfo> _childInfos = new List<DocumentAccessInfo>();
			/// <summary>
			/// Filled on the first GetCategories call and never reset, so children added to the
			/// tree afterwards are not reflected.
			/// </summary>
			private string[] _categories;
			private DocumentAccessInfo _parent;
			private readonly bool _isSingleton;
			private readonly bool _canSaveData;

			public DocumentAccessInfo(Type type)
			{
				_type = type;
			}

			/// <summary>
			/// With a null or empty array every setting keeps its default (null category, default
			/// engine, false flags); more than one attribute makes Single throw.
			/// </summary>
			internal DocumentAccessInfo(Type type, DocumentSerializationAttribute[] attrAr)
			{
				_type = type;
				if (attrAr != null && attrAr.Length > 0)
				{
					DocumentSerializationAttribute attr = attrAr.Single();
					_category = attr.Category;
					_groupCategory = attr.GroupCategory;
					_engine = attr.Engine;
					_cacheInHandler = attr.CacheInHandler;
					_documentBuilder = attr.DocumentBuilder;
					_typeForSerrialization = attr.TypeForSerialization;
					_removalRuleType = attr.RemovalRule;
					_documentType = attr.DocumentType;
					_isSingleton = attr.IsSingleton;
					_canSaveData = attr.CanSaveData;
				}
			}

			public DocumentAccessInfo(Type type, DocumentSerializationEngine engine, string category)
			{
				_type = type;
				_engine = engine;
				_category = category;
			}

			public DocumentAccessInfo Parent
			{
				get { return _parent; }
				set { _parent = value; }
			}

			public bool IsSingleton
			{
				get { return _isSingleton; }
			}

			public Type Type
			{
				get { return _type; }
			}

			public List<DocumentAccessInfo> ChildInfos
			{
				get { return _childInfos; }
			}

			public string Category
			{
				get { return _category; }
			}

			public string GetCategory()
			{
				return _category;
			}

			/// <summary>
			/// Category whose rights the type shares (null: its own).
			/// </summary>
			public string GroupCategory
			{
				get { return _groupCategory; }
			}

			public Type TypeForSerrialization
			{
				get { return _typeForSerrialization; }
			}

			public DocumentSerializationEngine Engine
			{
				get { return _engine; }
			}

			public bool CacheInHandler
			{
				get { return _cacheInHandler; }
			}

			public Type DocumentBuilder
			{
				get { return _documentBuilder; }
			}

			public Type RemovalRuleType
			{
				get { return _removalRuleType; }
			}

			public EDocumentType DocumentType
			{
				get { return _documentType; }
			}

			public bool CanSaveData
			{
				get { return _canSaveData; }
			}

			/// <summary>
			/// Admin objects (the InsightObject types) are kept in the admin database, not in a
			/// project.
			/// </summary>
			public bool GetIsAdminDocument()
			{
				return _type != null && typeof(AuthenticationCore.InsightObject).IsAssignableFrom(_type);
			}

			public bool Equals(DocumentAccessInfo other)
			{
				if (ReferenceEquals(null, other)) return false;
				if (ReferenceEquals(this, other)) return true;
				return Equals(other._type, _type);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (ReferenceEquals(this, obj)) return true;
				// An instance of any subclass, such as LightDocumentAccessInfo, fails this exact
				// type check, so Equals(object) returns false for it even when the Type matches.
				if (obj.GetType() != typeof (DocumentAccessInfo)) return false;
				return Equals((DocumentAccessInfo) obj);
			}

			public override int GetHashCode()
			{
				return _type != null ? _type.GetHashCode() : 0;
			}

			/// <summary>
			/// Collects the non-empty categories of this info and of every descendant, without
			/// duplicates; for a base with category "A", a child with "B" and a grandchild with
			/// none, the result holds "A" and "B".
			/// </summary>
			public string[] GetCategories()
			{
				if (_categories == null)
				{
					IEnumerable<DocumentAccessInfo> children =
						ChildInfos.TreeAsEnumerable(info => info.ChildInfos).
							Union(new[] {this});
					_categories =
						children.Where(accessInfo => !string.IsNullOrEmpty(accessInfo._category)).
							Select(
							documentAccessInfo => documentAccessInfo._category).
							Distinct().ToArray();
				}
				return _categories;
			}
		}

		/// <summary>
		/// The Type of this info is the light type, while engine and category are copied by the
		/// caller from the main type's info; TypeForSerrialization stays null.
		/// </summary>
		public class LightDocumentAccessInfo : DocumentAccessInfo
		{
			private readonly Type _mainType;

			public LightDocumentAccessInfo(Type lightType, Type mainType, DocumentSerializationEngine engine, string category)
				: base(lightType, engine, category)
			{
				_mainType = mainType;
			}
		}


		/// <summary>
		/// Holds every document type plus every base type and public nested type reached from one,
		/// whether or not those carry the attribute.
		/// </summary>
		protected static readonly Dictionary<Type, DocumentAccessInfo> DocumentsInfoMap =
			new Dictionary<Type, DocumentAccessInfo>();

		/// <summary>
		/// Light type to one info per LightDocumentAttribute whose target type is in
		/// DocumentsInfoMap.
		/// </summary>
		public static readonly Dictionary<Type, LightDocumentAccessInfo[]> LightDocumentsInfoMap;

		public static readonly Dictionary<string, LightDocumentAccessInfo> LightDocumentTypes;

		/// <summary>
		/// Category to the most basic type among the infos sharing that category.
		/// </summary>
		public static readonly Dictionary<string, DocumentAccessInfo> DocumentTypes =
			new Dictionary<string, DocumentAccessInfo>();

		static DocumentHandler()
		{
			var documentTypes = new List<Type>();
			var allTypes = Assembly.GetExecutingAssembly().GetTypes().ToList();
			// IIdentifiable is added to the scan and is registered only if it passes the
			// IDocumentMarker check below like any other type.
			allTypes.Add(typeof (IIdentifiable));
			foreach (Type t in allTypes)
			{
				if (typeof (IDocumentMarker).IsAssignableFrom(t))
				{
					documentTypes.Add(t);
				}
			}

			foreach (Type t in documentTypes.ToArray())
			{
				// Document types read attributes with inheritance, so one declared on an ancestor
				// applies; base and nested infos created below read only attributes declared on
				// the type itself, and are replaced if that type is later scanned as a document.
				var attrAr =
					(DocumentSerializationAttribute[])
						t.GetCustomAttributes(typeof (DocumentSerializationAttribute), true);
				var accessInfo = new DocumentAccessInfo(t, attrAr);
				// An entry may already exist because it was created earlier as a base or nested
				// type of another document. That older entry is replaced in the map by the new
				// accessInfo, which takes over its children and parent link.
				if (!DocumentsInfoMap.ContainsKey(t))
				{
					DocumentsInfoMap.Add(t, accessInfo);
				}
				else
				{
					var existingInfo = DocumentsInfoMap[t];
					foreach (var child in existingInfo.ChildInfos)
					{
						accessInfo.ChildInfos.Add(child);
						child.Parent = accessInfo;
					}
					accessInfo.Parent = existingInfo.Parent;
					if (existingInfo.Parent != null)
					{
						int index = existingInfo.Parent.ChildInfos.IndexOf(existingInfo);
						if (index >= 0)
						{
							existingInfo.Parent.ChildInfos[index] = accessInfo;
						}
					}
					DocumentsInfoMap[t] = accessInfo;
				}
				// Any class has a base type, so a document deriving directly from object also puts
				// an info for System.Object into the map, with default settings.
				if (t.BaseType != null)
				{
					if (DocumentsInfoMap.ContainsKey(t.BaseType))
					{
						// Skips the link when an info for the same type is already a child, which
						// keeps repeated passes from adding duplicates.
						if (!DocumentsInfoMap[t.BaseType].ChildInfos.Contains(accessInfo))
						{
							DocumentsInfoMap[t.BaseType].ChildInfos.Add(accessInfo);
							accessInfo.Parent = DocumentsInfoMap[t.BaseType];
						}

					}
					else
					{
						var baseAttrAr =
							(DocumentSerializationAttribute[])
								t.BaseType.GetCustomAttributes(typeof (DocumentSerializationAttribute), false);
						var baseAccessInfo = new DocumentAccessInfo(t.BaseType, baseAttrAr);
						baseAccessInfo.ChildInfos.Add(accessInfo);
						accessInfo.Parent = baseAccessInfo;
						DocumentsInfoMap.Add(t.BaseType, baseAccessInfo);
					}
				}

				// GetNestedTypes returns only public nested types, and each one is added as a
				// child whether or not it is a document.
				foreach (var nestedType in t.GetNestedTypes())
				{
					if (DocumentsInfoMap.ContainsKey(nestedType))
					{
						if (!accessInfo.ChildInfos.Contains(DocumentsInfoMap[nestedType]))
						{
							accessInfo.ChildInfos.Add(DocumentsInfoMap[nestedType]);
							DocumentsInfoMap[nestedType].Parent = accessInfo;
						}
						
					}
					else
					{
						var nestedAttrAr =
							(DocumentSerializationAttribute[])
								nestedType.GetCustomAttributes(typeof (DocumentSerializationAttribute), false);
						var nestedAccessInfo = new DocumentAccessInfo(nestedType, nestedAttrAr);
						accessInfo.ChildInfos.Add(nestedAccessInfo);
						nestedAccessInfo.Parent = accessInfo;
						DocumentsInfoMap.Add(nestedType, nestedAccessInfo);
					}
				}
			}
			foreach (
				var group in
					DocumentsInfoMap.Values.Where(t => !string.IsNullOrWhiteSpace(t.GetCategory())).
						GroupBy(t => t.GetCategory())
				)
			{
				// Returns -1 when t1 is a base of t2, so the Aggregate keeps the more basic type:
				// for Base and Derived sharing a category, Compare(Base, Derived) is -1 and Base
				// wins. For unrelated types the later one in the group wins.
				var typeComparer = Comparers.Create<Type>((t1, t2) =>
				{
					if (t1 == t2) return 0;
					return t1.IsAssignableFrom(t2) ? -1 : 1;
				});
				Type resultType =
					group.Select(d => d.Type).
						Aggregate((acc, type) => typeComparer.Compare(acc, type) < 0 ? acc : type);

				// The map holds one info per type, so Single finds exactly the chosen entry.
				DocumentAccessInfo accessInfo = group.Single(d => d.Type == resultType);
				DocumentTypes.Add(group.Key, accessInfo);
			}

			// Only attributes declared on the light type itself count, and targets missing from
			// DocumentsInfoMap are dropped; a light type whose targets are all missing gets no
			// entry.
			LightDocumentsInfoMap = (from t in documentTypes
				let attrs = (LightDocumentAttribute[]) t.GetCustomAttributes(typeof (LightDocumentAttribute), false)
				where attrs.Length > 0
				from lightAttr in attrs
				where DocumentsInfoMap.ContainsKey(lightAttr.DucumentType)
				let accessInfo = DocumentsInfoMap[lightAttr.DucumentType]
				let lightData = new {LightType = t, AccessInfo = new LightDocumentAccessInfo(t, lightAttr.DucumentType, accessInfo.Engine, accessInfo.GetCategory())}
				group lightData by lightData.LightType).ToDictionary(g => g.Key, g => g.Select(d => d.AccessInfo).ToArray());

			LightDocumentTypes = new Dictionary<string, LightDocumentAccessInfo>();
			foreach (var group in LightDocumentsInfoMap.Values.SelectMany(a=>a).Where(t => !string.IsNullOrWhiteSpace(t.GetCategory())).GroupBy(t => t.GetCategory()))
			{
				// Single throws when two light infos share a category, for example two light types
				// pointing at the same main type; the throw fails the whole type initialization.
				LightDocumentTypes.Add(group.Key, group.Single());
			}
		}

		/// <summary>
		/// Light types are not in DocumentsInfoMap, so they throw ArgumentException here unless
		/// also registered as documents.
		/// </summary>
		public static DocumentAccessInfo GetAccessInfo([NotNull] Type docType)
		{
			if (docType == null)
			{
				throw new ArgumentNullException("docType");
			}
			if (DocumentsInfoMap.ContainsKey(docType))
			{
				return DocumentsInfoMap[docType];
			}
			throw new ArgumentException(string.Format("Document type '{0}' is not registered", docType.Name));
		}

		public static bool TryGetAccessInfo([NotNull] Type docType, out DocumentAccessInfo documentAccessInfo)
		{
			if (docType == null)
			{
				throw new ArgumentNullException("docType");
			}
			if (DocumentsInfoMap.ContainsKey(docType))
			{
				documentAccessInfo = DocumentsInfoMap[docType];
				return true;
			}
			else
			{
				documentAccessInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Uses the runtime type of the object; the result is null for a registered type without a
		/// category.
		/// </summary>
		public static string GetCategory(IIdentifiable identifiable)
		{
			return GetAccessInfo(identifiable.GetType()).Category;
		}

		/// <summary>
		/// The category for a category or a document type name; an unknown name is returned as is.
		/// </summary>
		public static string GetCategory(string categoryOrTypeName)
		{
			// Searches only the representative types in DocumentTypes: for category "Rep" with
			// type ReportDoc, both "Rep" and "ReportDoc" return "Rep", while a derived type's name
			// or an unknown string comes back unchanged.
			if (categoryOrTypeName == null || DocumentTypes.ContainsKey(categoryOrTypeName))
				return categoryOrTypeName;

			var info = DocumentTypes.Values.FirstOrDefault(item => item.Type != null && item.Type.Name == categoryOrTypeName);
			return info != null ? info.Category : categoryOrTypeName;
		}

		public static string GetCategory(Type docType)
		{
			return GetAccessInfo(docType).Category;
		}

		public static string GetCategory<T>() where T : IDocumentMarker
		{
			return GetAccessInfo<T>().Category;
		}

		/// <summary>
		/// A null category reaches ContainsKey, which throws ArgumentNullException.
		/// </summary>
		public static bool TryGetAccessInfo([NotNull] string docType, out DocumentAccessInfo documentAccessInfo)
		{
			if (DocumentTypes.ContainsKey(docType))
			{
				documentAccessInfo = DocumentTypes[docType];
				return true;
			}
			documentAccessInfo = null;
			return false;
		}
		public static DocumentAccessInfo GetAccessInfo([NotNull] string category)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}
			// An unknown category throws KeyNotFoundException here, unlike the type overload's
			// ArgumentException.
			return DocumentTypes[category];
		}

		public static DocumentAccessInfo GetAccessInfo<T>() where T : IDocumentMarker
		{
			return GetAccessInfo(typeof (T));
		}

		public static bool IsLightType(Type documentType)
		{
			return LightDocumentsInfoMap.ContainsKey(documentType);
		}

		public static bool IsLightType<T>() where T : IIdentifiable
		{
			return LightDocumentsInfoMap.ContainsKey(typeof(T));
		}

		/// <summary>
		/// Also true for base types such as object and for nested types that entered the map only
		/// through the tree.
		/// </summary>
		public static bool IsDocumentRegistered(Type docType)
		{
			return DocumentsInfoMap.ContainsKey(docType) || LightDocumentsInfoMap.ContainsKey(docType);
		}

		public static bool IsDocumentRegistered<T>() where T : IIdentifiable
		{
			return IsDocumentRegistered(typeof(T));
		}

		#region serialization

		/// <summary>
		/// Load replaces the Name, Id, ParentId and OwnerId read from the bytes with the
		/// descriptor's values, and the casts need the result to implement IIdentifiable; Save
		/// writes back only Name, leaving the descriptor's ids as they were.
		/// </summary>
		private class XmlDataSerializer : IDataSerializer
		{
			private readonly XmlSerializer _xmlSerializer;

			public XmlDataSerializer([NotNull] Type documentType)
			{
				if (documentType == null)
				{
					throw new ArgumentNullException("documentType");
				}
				_xmlSerializer = new XmlSerializer(documentType);
			}

			 public T Load<T>(IDocumentContainer sourceContainer)
			{
				using (var ms = new MemoryStream(sourceContainer.Data))
				{
					var document = (T)_xmlSerializer.Deserialize(ms);
					((IIdentifiable)document).Name = sourceContainer.Descriptor.Name;
					((IIdentifiable)document).Id = sourceContainer.Descriptor.Id;
					((IIdentifiable)document).ParentId = sourceContainer.Descriptor.ParentId;
					((IIdentifiable)document).OwnerId = sourceContainer.Descriptor.OwnerId;

					return document;
				}
			}

			 public void Save(IDocumentContainer destinationContainer, object document)
			{
				using (var ms = new MemoryStream())
				{
					_xmlSerializer.Serialize(ms, document);
					destinationContainer.Descriptor.Name = ((IIdentifiable)document).Name;
					destinationContainer.Data = ms.ToArray();
				}
			}
		}

		/// <summary>
		/// Same contract as XmlDataSerializer, using DataContractSerializer for reading and writing
		/// the bytes.
		/// </summary>
		private class WcfDataSerizalizer : IDataSerializer
		{
			private readonly DataContractSerializer _wcfSerializer;

			public WcfDataSerizalizer([NotNull] Type documentType)
			{
				if (documentType == null)
				{
					throw new ArgumentNullException("documentType");
				}
				_wcfSerializer = new DataContractSerializer(documentType);
			}

			 public T Load<T>(IDocumentContainer sourceContainer)
			{
				using (var ms = new MemoryStream(sourceContainer.Data))
				{
					var document = (T) _wcfSerializer.ReadObject(ms);
					((IIdentifiable) document).Name = sourceContainer.Descriptor.Name;
					((IIdentifiable)document).Id = sourceContainer.Descriptor.Id;
					((IIdentifiable)document).ParentId = sourceContainer.Descriptor.ParentId;
					((IIdentifiable)document).OwnerId = sourceContainer.Descriptor.OwnerId;
					return document;
				}
			}

			 public void Save(IDocumentContainer destinationContainer, object document)
			{
				using (var ms = new MemoryStream())
				{
					_wcfSerializer.WriteObject(ms, document);
					destinationContainer.Descriptor.Name = ((IIdentifiable)document).Name;
					destinationContainer.Data = ms.ToArray();
				}
			}
		}

		/// <summary>
		/// An XML serializer of the type, not kept in any cache.
		/// </summary>
		public static IDataSerializer CreateXmlSerializer([NotNull] Type documentType)
		{
			// Ignores the registry, so the engine and TypeForSerrialization settings of the type
			// play no part.
			return new XmlDataSerializer(documentType);
		}

		public IIdentifiable DeserializeDocument(IDocumentContainer sourceContainer)
		{
			// The descriptor's category leads to its representative type, so the serializer is
			// built for the most basic type of that category; an unknown category throws
			// KeyNotFoundException.
			DocumentAccessInfo accessInfo = DocumentTypes[sourceContainer.Descriptor.Category];
			Type documentType = accessInfo.Type;
			IDataSerializer serializer = GetSerializer(documentType);
			return serializer.Load<IIdentifiable>(sourceContainer);
		}

		#endregion

		#region documentBuilder

		/// <summary>
		/// Keyed by the requested document type rather than the serialization type, so two types
		/// sharing a TypeForSerrialization get separate serializers.
		/// </summary>
		private readonly Dictionary<Type, IDataSerializer> _documentSerializers =
			new Dictionary<Type, IDataSerializer>();

		public IDataSerializer GetSerializer(Type documentType)
		{
			lock (_documentSerializers)
			{
				if (_documentSerializers.ContainsKey(documentType))
				{
					return _documentSerializers[documentType];
				}
			}
			// Lookup, build and insert all happen under one lock, so a second thread waiting here
			// finds the cached entry in the re-check instead of adding a duplicate key.
			lock (_documentSerializers)
			{
				if (_documentSerializers.ContainsKey(documentType))
				{
					return _documentSerializers[documentType];
				}

				DocumentAccessInfo accessInfo;
				if (IsLightType(documentType))
				{
					// A light type uses its first info, taking the main type's engine; since its
					// TypeForSerrialization is null, the light type itself is serialized.
					accessInfo = LightDocumentsInfoMap[documentType].First();
				}
				else if (!TryGetAccessInfo(documentType, out accessInfo))
				{
					throw new InvalidOperationException(string.Format("Document {0} is not registered", documentType.Name));
				}

				Type serializationType = documentType;
				if (accessInfo.TypeForSerrialization != null)
				{
					serializationType = accessInfo.TypeForSerrialization;
				}

				IDataSerializer serializer;
				if (accessInfo.Engine == DocumentSerializationEngine.Xml)
				{
					serializer = new XmlDataSerializer(serializationType);
				}
				else if(accessInfo.Engine == DocumentSerializationEngine.Wcf)
				{
					serializer = new WcfDataSerizalizer(serializationType);
				}
				else
				{
					throw new InvalidOperationException(string.Format("Serialization engine {0} for document {1} is not supported", accessInfo.Engine, documentType.Name));
				}

				// Reached only when construction succeeded, so a failing type leaves nothing in
				// the cache and is retried on the next call.
				_documentSerializers.Add(documentType, serializer);

				return serializer;
				
			}
		}

		/// <summary>
		/// Creates a new builder on every call; the builder type needs a public parameterless
		/// constructor and must implement IDocumentBuilder, otherwise CreateInstance or the cast
		/// throws.
		/// </summary>
		[NotNull]
		public static IDocumentBuilder GetDocumentBuilder(IIdentifiable document)
		{
			var documentAccessInfo = GetAccessInfo(document.GetType());
			if (documentAccessInfo.DocumentBuilder == null)
			{
				return new EmptyDocumentBuilder();
			}
			return (IDocumentBuilder) Activator.CreateInstance(documentAccessInfo.DocumentBuilder);
		}

		#endregion
	}
}
