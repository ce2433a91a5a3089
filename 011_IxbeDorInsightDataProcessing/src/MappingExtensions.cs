/*
 * Resolves dimension ids against a database mapping tree. A dimension is found by walking the root
 * sources and their joined sources until a source link targets it, which yields a MappingLink
 * holding the alias path to the owning source, the source field and any transformation name. The
 * other extensions take such a link back to its source through FindMappingSource over that path,
 * and from there to the physical or derived field, its type, its metadata type and whether it
 * aggregates. RequestedDerivedFields gathers the derived fields a set of dimensions needs,
 * following nested references into child mapping documents that are not stored to the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.Records.TypeDefinition;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;

namespace IxbeDor.Insight.DataProcessing
{
	public static class MappingExtensions
	{
		public static DBMappingSourceBase FindMappingSource(this IDBMappingDocument document, IEnumerable<string> path)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));

			return FindMappingSource(document.DBMapping, path);
		}

		public static DBMappingSourceBase FindMappingSource(this DBMapping mapping, IEnumerable<string> path)
		{
			if (mapping == null) throw new ArgumentNullException(nameof(mapping));
			if (path == null) throw new ArgumentNullException(nameof(path));

			return FindMappingSource(mapping.RootSources, path);
		}

		public static DBMappingSourceBase FindMappingSource(this DBMappingSourceBase source, IEnumerable<string> path)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			// Wrapping the single source makes it the only candidate for the first path key, so
			// the path must begin with this source's own key, as paths built by FindLink from this
			// source do.
			return FindMappingSource(new MappingSourceCollection(new[] { source }), path);
		}

		/// <summary>
		/// Each key is looked up in turn: the first in the given sources, each later one in the
		/// JoinedSources of the source found just before. A missing key gives null, and so does an
		/// empty path, because current is never set. Example: ["Orders","Customer"] finds "Orders"
		/// among the sources, then "Customer" among the joined sources of Orders.
		/// </summary>
		private static DBMappingSourceBase FindMappingSource(MappingSourceCollection sources, IEnumerable<string> path)
		{
			if (sources == null) throw new ArgumentNullException(nameof(sources));
			if (path == null) throw new ArgumentNullException(nameof(path));

			DBMappingSourceBase current = null;

			foreach (string part in path)
			{
				if (!(current?.JoinedSources ?? sources).TryGetItem(part, out current))
					return null;
			}

			return current;
		}

		public static MappingLink FindLink(this IDBMappingDocument document, string dimensionId)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));

			return FindLink(document.DBMapping.RootSources, dimensionId);
		}

		private static MappingLink FindLink(this IEnumerable<DBMappingSourceBase> mappings, string dimensionId, IEnumerable<string> path = null)
		{
			if (mappings == null) throw new ArgumentNullException(nameof(mappings));

			return mappings.FindLinks(dimensionId, path).FirstOrDefault();
		}

		/// <summary>
		/// The query is lazy, so FirstOrDefault in FindLink stops at the first source that yields a
		/// link. Source order therefore decides which link wins when several sources map the same
		/// dimension.
		/// </summary>
		private static IEnumerable<MappingLink> FindLinks(this IEnumerable<DBMappingSourceBase> mappings, string dimensionId, IEnumerable<string> path = null)
		{
			if (mappings == null) throw new ArgumentNullException(nameof(mappings));

			return mappings.Select(item => new { item, link = FindLink(item, dimensionId, path) })
				.Where(a => a.link != null)
				.Select(a => a.link);
		}

		/// <summary>
		/// This is a depth-first search. linkPath is the parent path plus this source's
		/// AliasOrName. With no actual link for the dimension here, the joined sources are searched
		/// with linkPath as their parent. A link that is found is accepted only when it has a
		/// transformation, names a derived field, or names an item or field that exists in the
		/// source document. Otherwise the search goes on into the joined sources. Example: root "A"
		/// has no link, and joined "B" links field "X" of its table, giving path ["A","B"] and
		/// Source "X".
		/// </summary>
		public static MappingLink FindLink(this DBMappingSourceBase mapping, string dimensionId, IEnumerable<string> path = null)
		{
			if (mapping == null) throw new ArgumentNullException(nameof(mapping));

			string[] linkPath = path != null ? path.Append(mapping.AliasOrName).ToArray() : new[] { mapping.AliasOrName };
			MappingSourceLink sourceLink = mapping.Links.FindActualLinkByTarget(dimensionId);

			if (sourceLink == null)
				return FindLinks(mapping.JoinedSources, dimensionId, linkPath).FirstOrDefault();
			else
			{
				string linkSource = sourceLink.SourceField;

				if (sourceLink.HasTransformation() || mapping.DerivedFields.Contains(linkSource))
					return new MappingLink(linkPath, linkSource, dimensionId, sourceLink.Transformation);

				if (mapping.SourceDocument.Document is IDimensionItemsHolder table && table.Items.Contains(linkSource))
					return new MappingLink(linkPath, linkSource, dimensionId, sourceLink.Transformation);

				if (mapping.SourceDocument.Document is IDBTable db && db.ContainsField(linkSource))
					return new MappingLink(linkPath, linkSource, dimensionId, sourceLink.Transformation);

				return FindLink(mapping.JoinedSources, dimensionId, linkPath);
			}
		}

		/// <summary>
		/// Returns null when no source links the dimension. When a link exists but names no derived
		/// field and no table field, the type lookup throws through RequiredField.
		/// </summary>
		public static ETypeKind? FieldType(this IDBMappingDocument document, string dimensionId)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));

			MappingLink link = FindLink(document, dimensionId);
			if (link == null)
				return null;

			return link.FieldType(document);
		}

		/// <summary>
		/// The metadata type comes from the derived field when the link names one, and from the
		/// source table's field otherwise.
		/// </summary>
		public static MetadataType FieldMetadataType(this IDBMappingDocument document, string dimensionId, bool nullable = false)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));

			MappingLink link = FindLink(document, dimensionId);
			if (link == null)
				return null;

			DBMappingSourceBase mapping = link.MappingSource(document);
			return !link.IsDerived(mapping)
				? link.Field(mapping).MetaType(nullable)
				: link.DerivedField(mapping).MetaType(nullable);
		}

		public static bool HasAggregation(this IDBMappingDocument document, string dimensionId)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));

			// Every root source is searched, so links reachable from any root source are seen here.
			return document.DBMapping.RootSources.Any(source => source.HasAggregation(dimensionId));
		}

		internal static bool HasAggregation(this OnDemandQuerySource querySource, string dimensionId, IDBMappingDocument document = null)
		{
			if (querySource == null) throw new ArgumentNullException(nameof(querySource));

			return querySource.RootSource.HasAggregation(dimensionId, document);
		}

		/// <summary>
		/// A dimension aggregates when its link's transformation is flagged IsAggregation, or when
		/// the linked derived field is non-empty and its expression contains an aggregation.
		/// </summary>
		public static bool HasAggregation(this DBMappingSourceBase rootSource, string dimensionId, IDBMappingDocument document = null)
		{
			if (rootSource == null) throw new ArgumentNullException(nameof(rootSource));

			MappingLink link = rootSource.FindLink(dimensionId);
			if (link == null)
				return false;

			TransformFunction transformation = link.Transformation();
			if (transformation != null && transformation.IsAggregation)
				return true;

			// Without a document, link.Path is resolved from rootSource itself. This works because
			// FindLink started the path with rootSource's own key.
			DerivedField field = document != null ? link.DerivedField(document) : link.DerivedField(rootSource.FindMappingSource(link.Path));
			return !field.IsNullOrEmpty() && field.TransformationExpression.HasAggregation(document);
		}

		/// <summary>
		/// hasDirectExpression is captured by the visitor callback and never reset. As soon as a
		/// visit sets it, the field being visited is returned, so later fields are never visited.
		/// Fields are checked in the order RequestedDerivedFields yields them, and null comes back
		/// when none has a direct expression.
		/// </summary>
		public static DerivedField FindDirectExpression(this IDBMappingDocument document, ICollection<string> dimensions)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));
			if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

			bool hasDirectExpression = false;

			var visitor = new StatementVisitor
			{
				DirectExpressionAction = _ => { hasDirectExpression = true; }
			};

			foreach (Tuple<DBMappingSourceBase, DerivedField> tuple in document.RequestedDerivedFields(dimensions))
			{
				visitor.Visit(tuple.Item2.TransformationExpression);
				if (hasDirectExpression)
					return tuple.Item2;
			}

			return null;
		}

		/// <summary>
		/// This is an iterator that yields in three stages: derived fields linked directly by the
		/// requested dimensions, then the nested derived fields found while visiting those, then
		/// the results for each child document. nestedDeriveds and childDocuments are complete only
		/// after the first loop ends, which the later loops rely on. A caller that stops early, as
		/// FindDirectExpression does, leaves the later stages unrun.
		/// </summary>
		public static IEnumerable<Tuple<DBMappingSourceBase, DerivedField>> RequestedDerivedFields(this IDBMappingDocument document, ICollection<string> dimensions)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));
			if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

			// Field ids are grouped per child document. The HashSet drops duplicates, so each
			// child is recursed into once, with the union of its ids.
			var childDocuments = new Dictionary<IDBMappingDocument, HashSet<string>>();

			void AddDimensions(IDBMappingDocument child, string dimension)
				=> childDocuments.GetOrAdd(child, () => new HashSet<string>()).Add(dimension);

			var nestedDeriveds = new List<Tuple<DBMappingSourceBase, DerivedField>>();
			
			var finder = new StatementVisitor();
			// Runs for each event operand visited. The operand's TableAlias is resolved to a
			// mapping source by id. A derived field there is recorded and its expression visited
			// with this same visitor, so references nested at any depth are collected too.
			// Otherwise, when the source's document is a mapping document that does not store its
			// data to the database, the field id is queued for that child.
			finder.EventOperandAction = field =>
			{
				DBMappingSourceBase mapping = document.DBMapping.FindMappingSourceById(field.TableAlias);
				if (mapping == null)
					return;

				DerivedField nestedDerived = mapping.DerivedFields.GetItemOrDefault(field.FieldId);
				if (nestedDerived != null)
				{
					nestedDeriveds.Add(Tuple.Create(mapping, nestedDerived));
					finder.Visit(nestedDerived.TransformationExpression);
					return;
				}

				if (!(mapping.SourceDocument?.Document is IDBMappingDocument refference))
					return;

				if (refference.StoreDataToDatabase)
					return;

				AddDimensions(refference, field.FieldId);
			};

			foreach (string dimension in dimensions)
			{
				MappingLink link = document.FindLink(dimension);
				if (link == null)
					continue;

				DBMappingSourceBase source = link.MappingSource(document);

				DerivedField derived = link.DerivedField(document);
				if (derived != null)
				{
					finder.Visit(derived.TransformationExpression);
					yield return Tuple.Create(source, derived);
					continue;
				}

				// A dimension that links to a physical field is followed only into a child mapping
				// document that does not store its data to the database, and only when the field
				// exists there.
				if (!(source.SourceDocument.Document is IDBMappingDocument table))
					continue;

				if (table.StoreDataToDatabase)
					continue;

				var sourceField = link.Field(document);
				if (sourceField != null)
					AddDimensions(table, sourceField.Id);
			}

			foreach (Tuple<DBMappingSourceBase, DerivedField> tuple in nestedDeriveds)
				yield return tuple;

			foreach (Tuple<DBMappingSourceBase, DerivedField> item in childDocuments.SelectMany(item => item.Key.RequestedDerivedFields(item.Value)))
				yield return item;
		}

		/// <summary>
		/// Supplies a name for error messages: the Name of an IIdentifiable, or an empty string for
		/// anything else.
		/// </summary>
		private static string GetDocumentTitle(object document)
		{
			var tableWithHeader = document as IIdentifiable;
			if (tableWithHeader == null)
				return string.Empty;

			return tableWithHeader.Name;
		}

		/// <summary>
		/// The link path is resolved from the document's root sources. When it cannot be resolved,
		/// an ArgumentException gives the path joined with backslashes.
		/// </summary>
		public static DBMappingSourceBase MappingSource(this MappingLink link, IDBMappingDocument document)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));
			if (document == null) throw new ArgumentNullException(nameof(document));

			DBMappingSourceBase mapping = document.FindMappingSource(link.Path);
			if (mapping == null)
				throw new ArgumentException($@"Mapping source [{string.Join(@"\", link.Path)}] is not found in document ""{GetDocumentTitle(document)}"".", nameof(link));

			return mapping;
		}

		public static IDBField Field(this MappingLink link, IDBMappingDocument document)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			DBMappingSourceBase mapping = link.MappingSource(document);
			return link.Field(mapping);
		}

		/// <summary>
		/// Returns null when the mapping has no source document or the table lacks link.Source, and
		/// throws when the source document is not an IDBTable.
		/// </summary>
		public static IDBField Field(this MappingLink link, DBMappingSourceBase mapping)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			if (mapping.SourceDocument == null)
				return null;

			if (!(mapping.SourceDocument.Document is IDBTable source))
				throw new ArgumentException($@"Source document on mapping [{string.Join(@"\", link.Path)}] in ""{GetDocumentTitle(mapping.SourceDocument.Document)}"" is not a dimensions items holder.", nameof(link));

			if (!source.ContainsField(link.Source))
				return null;

			return source.GetFieldById(link.Source);
		}

		public static IDBField RequiredField(this MappingLink link, IDBMappingDocument document)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			DBMappingSourceBase mapping = link.MappingSource(document);
			return link.RequiredField(mapping);
		}

		/// <summary>
		/// Turns the null result of Field into an ArgumentException that carries the link's
		/// ToString form.
		/// </summary>
		public static IDBField RequiredField(this MappingLink link, DBMappingSourceBase mapping)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			var source = link.Field(mapping);
			if (source == null)
				throw new ArgumentException($@"Dimension or derived field for link ""{link}"" is not found.", nameof(link));

			return source;
		}

		/// <summary>
		/// Throws through MappingSource when the link path is not in the document.
		/// </summary>
		public static bool IsDerived(this MappingLink link, IDBMappingDocument document)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));
			if (document == null) throw new ArgumentNullException(nameof(document));

			DBMappingSourceBase mapping = link.MappingSource(document);

			return mapping.DerivedFields.Contains(link.Source);
		}

		public static bool IsDerived(this MappingLink link, DBMappingSourceBase mapping)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));
			if (mapping == null) throw new ArgumentNullException(nameof(mapping));

			return mapping.DerivedFields.Contains(link.Source);
		}

		public static DerivedField DerivedField(this MappingLink link, IDBMappingDocument document)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			DBMappingSourceBase mapping = link.MappingSource(document);
			return mapping.DerivedFields.GetItemOrDefault(link.Source);
		}

		public static DerivedField DerivedField(this MappingLink link, DBMappingSourceBase mapping)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));
			if (mapping == null) throw new ArgumentNullException(nameof(mapping));

			return mapping.DerivedFields.GetItemOrDefault(link.Source);
		}

		/// <summary>
		/// Returns null both when the link has no transformation name and when the name is not
		/// among TransformFunction.Functions.
		/// </summary>
		public static TransformFunction Transformation(this MappingLink link)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			if (!string.IsNullOrEmpty(link.TransformationName) && TransformFunction.Functions.TryGetItem(link.TransformationName, out TransformFunction transformation))
				return transformation;

			return null;
		}

		/// <summary>
		/// With no argument type, this falls back to the transformation's own TypeKind; otherwise
		/// the result type is computed from an Element carrying the argument type.
		/// </summary>
		public static ETypeKind? ValueType(this TransformFunction transformation, ETypeKind? argumentType)
		{
			if (transformation == null) throw new ArgumentNullException(nameof(transformation));

			if (!argumentType.HasValue)
				return transformation.TypeKind;

			return transformation.ValueType(argumentType.Value);
		}

		public static ETypeKind ValueType(this TransformFunction transformation, ETypeKind argumentType)
		{
			if (transformation == null) throw new ArgumentNullException(nameof(transformation));

			return transformation.GetValueType(new Element { ValueType = argumentType });
		}

		/// <summary>
		/// A transformation counts as empty when it is null or has no SqlFunction.
		/// </summary>
		public static bool IsNullOrEmpty(this TransformFunction transformation)
		{
			return transformation == null || string.IsNullOrEmpty(transformation.SqlFunction);
		}

		public static ETypeKind? FieldType(this MappingLink link, IDBMappingDocument document)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			DBMappingSourceBase mapping = link.MappingSource(document);
			return link.FieldType(mapping);
		}

		/// <summary>
		/// The base type is the derived field's ValueType, or else the table field's Type, which
		/// throws when the field is missing. A transformation, if any, then maps that type to its
		/// result type.
		/// </summary>
		public static ETypeKind? FieldType(this MappingLink link, DBMappingSourceBase mapping)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			ETypeKind? type;
			DerivedField derivedField = link.DerivedField(mapping);
			if (derivedField != null)
				type = derivedField.ValueType;
			else
				type = link.RequiredField(mapping).Type;

			TransformFunction transformation = link.Transformation();
			if (transformation != null)
				type = transformation.ValueType(type);

			return type;
		}

	}
}
