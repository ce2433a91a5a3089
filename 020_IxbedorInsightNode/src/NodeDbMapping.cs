using System;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;

namespace Ixbedor.Insight.Node
{
	/// <summary>Класс для сопоставления правила связывания таблиц с объектом, представляющим структуру обрабатываемых данных.</summary>
	public class NodeDbMapping
	{
		/// <summary>Конструктор класса обеспечивает инициализацию экземпляра заданными значениями и значениями по умолчанию.</summary>
		/// <param name="document">Объект, которому присвоено данное правило связывания.</param>
		/// <param name="dbMappingDocument">Документ правила связывания таблиц.</param>
		/// <param name="rootSource">Корневое описание источника данных в правиле связывания таблиц. Если задано пустое значение, то берется первый элемент из коллекции корневых источников.</param>
		/// <exception cref="ArgumentNullException">Аргумент document имеет пустое значение.-или- Аргумент dbMappingDocument имеет пустое значение.</exception>
		public NodeDbMapping(IIdentifiable document, IDBMappingDocument dbMappingDocument, DBMappingSourceBase rootSource = null)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));
			if (dbMappingDocument == null) throw new ArgumentNullException(nameof(dbMappingDocument));
			Document = dbMappingDocument;

			// Metadata comes from the object the rule is assigned to, not from the mapping
			// document; the sources' own metadata is loaded separately.
			Metadata = MetadataService.GetMetadata(document);

			// With no rootSource given, the first root source is taken; an empty RootSources
			// collection makes this indexer throw rather than return null.
			RootSource = rootSource ?? dbMappingDocument.DBMapping.RootSources[0];
			// Sources is filled for the chosen root, so it must be set after RootSource.
			Sources = GetSources(RootSource);
		}

		/// <summary>Конструктор класса обеспечивает инициализацию экземпляра, заданными значениями.</summary>
		/// <param name="document">Документ правила связывания таблиц.</param>
		/// <param name="rootSource">Корневое описание источника данных в правиле связывания таблиц.</param>
		/// <param name="metadata">Метаданные источников для применения правила связывания таблиц.</param>
		/// <exception cref="ArgumentNullException">Аргумент document имеет пустое значение.-или- Аргумент rootSource имеет пустое значение.-или- Аргумент metadata имеет пустое значение.</exception>
		private NodeDbMapping(IDBMappingDocument document, DBMappingSourceBase rootSource, ObjectMetadata metadata)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));
			if (rootSource == null) throw new ArgumentNullException(nameof(rootSource));
			if (metadata == null) throw new ArgumentNullException(nameof(metadata));

			Document = document;
			RootSource = rootSource;
			Metadata = metadata;
			Sources = GetSources(RootSource);
		}

		/// <summary>Получает документ правила связывания таблиц.</summary>
		public IDBMappingDocument Document { get; private set; }
		/// <summary>Получает или задает корневое описание источника данных в правиле связывания таблиц.</summary>
		private DBMappingSourceBase RootSource { get; set; }
		/// <summary>Получает метаданные всех источников для применения связывания таблиц для получения их описательных полей.</summary>
		private ReadOnlyDictionary<string, ObjectMetadata> Sources { get; set; }
		/// <summary>Получает метаданные объекта для формирования правила связывания таблиц.</summary>
		public ObjectMetadata Metadata { get; private set; }
		/// <summary>Получает признак наличия поля времени в метаданных объекта.</summary>
		public bool HasTime => Metadata.Time != null;

		/// <summary>Возвращает копию данного экземпляра в котором будет применено связывание таблиц по указанному корневому источнику.</summary>
		/// <param name="rootSource">Новый корневой источник.</param>
		/// <returns>Объект для вычисления полей таблицы на основе нового связывания.</returns>
		/// <exception cref="ArgumentNullException">Аргумент rootSource имеет пустое значение.</exception>
		public NodeDbMapping WithRootSource(DBMappingSourceBase rootSource)
		{
			if (rootSource == null) throw new ArgumentNullException(nameof(rootSource));
			// Returns the same instance when the root is equal, avoiding a reload of all source
			// metadata; otherwise Document and Metadata are shared and only Sources is rebuilt for
			// the new root.
			return RootSource.Equals(rootSource) ? this : new NodeDbMapping(Document, rootSource, Metadata);
		}
		/// <summary>Выполняет поиск и возвращает тип описательного поля с указанным идентификатором описательного поля.</summary>
		/// <param name="dimensionId">Идентификатор описательного поля.</param>
		/// <returns>Тип описательного поля.</returns>
		/// <exception cref="ArgumentNullException">dimensionId has <see langword="null" /> value.</exception>
		public MetadataType SourceFieldType(string dimensionId)
		{
			if (dimensionId == null) throw new ArgumentNullException(nameof(dimensionId));

			var fieldDescription = SourceFieldDescription(dimensionId);

			// A dimension with no link in the current root has no type, so null is returned
			// instead of throwing.
			if (fieldDescription == null) return null;

			//Если в метаданных не найдено поле, то поиск в справочнике вычисляемых полей.
			return fieldDescription.Item1 != null ? fieldDescription.Item1.Type : fieldDescription.Item4.MetaType(true);
		}

		/// <summary>Выполняет поиск и возвращает описательное поле с указанным именем источника и идентификатором описательного поля.</summary>
		/// <param name="sourceName">Имя источника.</param>
		/// <param name="fieldId">Идентификатор описательного поля.</param>
		/// <returns>Элемент метаданных описательного поля.</returns>
		public DimensionMetadata SourceField(string sourceName, string fieldId)
		{
			if (sourceName == null) throw new ArgumentNullException(nameof(sourceName));
			if (fieldId == null) throw new ArgumentNullException(nameof(fieldId));

			// Indexing Sources throws KeyNotFoundException for an unknown source name, while an
			// unknown field id yields the default.
			return this.Sources[sourceName].Dimensions.GetItemOrDefault(fieldId);
		}

		/// <summary>Выполняет поиск и возвращает описательное поле с указанным идентификатором описательного поля.</summary>
		/// <param name="dimensionId">Идентификатор описательного поля.</param>
		/// <returns>Кортеж:
		///	<para/>- Первый элемент - Элемент метаданных описательного поля.
		///	<para/> - Второй элемент - Имя источника в правиле связывания.
		///	<para/> - Третий - Функция преобразования поля.
		///	<para/> - Четвертый - Вычисляемое поле из API динамических полей
		///	<para/> Если совпадения не найдено, то возвращается пустое значение.</returns>
		public Tuple<DimensionMetadata, string, TransformFunction, DerivedField> SourceFieldDescription(string dimensionId)
		{
			if (dimensionId == null) throw new ArgumentNullException(nameof(dimensionId));

			// The search starts from RootSource, so the same dimensionId can resolve differently
			// after WithRootSource.
			var mappingLink = RootSource.FindLink(dimensionId);
			if (mappingLink == null)
				return null;

			var mappingSource = mappingLink.MappingSource(Document);

			// The source is looked up by alias or name, the key GetSources used; a source missing
			// from Sources throws here. The field itself may be absent, leaving Item1 null, and
			// callers then fall back to the derived field in Item4.
			var metadata = Sources[mappingSource.AliasOrName].Fields.GetItemOrDefault(mappingLink.Source);
			var transform = mappingLink.Transformation();
			var derivedField = mappingLink.DerivedField(Document);

			// Item2 holds the alias or name actually used as the Sources key, so it can be passed
			// back to SourceField.
			return Tuple.Create(metadata, mappingSource.AliasOrName, transform, derivedField);
		}

		/// <summary>Метод для получения метаданных всех источников необходимых для применения правила связывания.</summary>
		/// <param name="root">Корневой источник данных.</param>
		/// <returns>Метаданные для источников правила связывания.</returns>
		/// <exception cref="ArgumentNullException">Аргумент root имеет пустое значение.</exception>
		private static ReadOnlyDictionary<string, ObjectMetadata> GetSources(DBMappingSourceBase root)
		{
			if (root == null) throw new ArgumentNullException(nameof(root));

			// Sources is keyed by alias or name; two sources sharing one would make building the
			// dictionary fail, assuming ToDictionary rejects duplicates like the standard one. The
			// result is read-only, so it can be shared between copies.
			return root.Sources(true).Select(item => new { item, metadata = MetadataService.GetMetadata(item.SourceDocument.Document) }).Select(a => Pair.Create(a.item.AliasOrName, a.metadata)).ToDictionary().AsReadOnly();
		}
	}
}
