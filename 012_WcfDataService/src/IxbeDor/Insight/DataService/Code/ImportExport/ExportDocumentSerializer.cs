/*
 * Normalizes exported documents so their serialized form does not depend on the local
 * installation. The local data database id is replaced by a fixed id wherever it appears,
 * singleton categories get fixed ids, the owner is fixed and session attributes are dropped.
 * Attributes, references and view child components are sorted. SerializeDocument applies these
 * steps to the descriptor, references and XML payload before data-contract serialization.
 * SerializeFolderDocument only normalizes the descriptor and clears the XML. Both change the
 * passed document in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    internal class ExportDocumentSerializer
    {
        /// <summary>
        /// Written in place of the local data database id in ids, parent ids, references,
        /// attributes and XML text.
        /// </summary>
        public static readonly Guid FixedDataDbId = Guid.Parse("DBBD79EF-FBC2-48F6-8151-3AC8F1D51006");

        /// <summary>
        /// Documents of these categories are exported under the listed id rather than their own id.
        /// </summary>
        public static readonly Dictionary<string, Guid> SingletonDocumentCategoryToId = new Dictionary<string, Guid>
        {
            ["TitleColors"] = Guid.Parse("3D2305BA-6565-4253-845D-2E4B10B7A09B"),
            ["SolutionConfigDocument"] = Guid.Parse("473A097A-38C9-4081-A4DB-DC2D53AC7563"),
            ["GeoDatabase"] = Guid.Parse("5A31CD4B-B772-401B-89C9-F03BC3B58F51")
        };

        private readonly Guid _dataDbId;

        internal ExportDocumentSerializer(Guid dataDbId)
        {
            _dataDbId = dataDbId;
        }

        internal byte[] SerializeDocument(ExportDocument document)
        {
            document.Descriptor = GetModifiedDescriptor(document.Descriptor);
            ModifyReferences(document);
            var xml = ReplaceDataDbId(document);
            if (NeedModifyXml(document))
            {
                var xDocument = XDocument.Parse(xml);
                SortComponents(document, xDocument.Root);
                xml = xDocument.ToString();
            }

            document.SetXml(xml);
            return TypeConversion.SerializeDataContractToXml(document);
        }

        private void ModifyReferences(ExportDocument document)
        {
            // A reference to the local database becomes one to the fixed id. For example, [local,
            // A, fixed] becomes [local, A, fixed, fixed], the filter gives [A, fixed, fixed], and
            // Distinct gives [A, fixed] before sorting.
            if (document.References.Contains(_dataDbId))
            {
                document.References.Add(FixedDataDbId);
            }

            document.References = document.References
                .Where(reference => reference != _dataDbId)
                .Distinct()
                .ToList();
            document.References.Sort();
        }

        private bool NeedModifyXml(ExportDocument document)
        {
            return document.Descriptor.Category == "View";
        }

        private DocumentDescriptor GetModifiedDescriptor(DocumentDescriptor descriptor)
        {
            // A parent id that points at the local database is remapped. An empty description
            // becomes null so that empty and missing serialize alike.
            var documentDescriptor = new DocumentDescriptor(GetDocumentId(descriptor), descriptor.Category, descriptor.Name, false,
                descriptor.ParentId == _dataDbId ? FixedDataDbId : descriptor.ParentId)
            {
                DocumentDescription = string.IsNullOrEmpty(descriptor.DocumentDescription) ? null : descriptor.DocumentDescription,
                OwnerId = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}"
            };

            // SessionId attributes are dropped and the rest sorted by name, then value, so equal
            // content exports in the same order.
            documentDescriptor.AddAttributes(descriptor.Attributes
                .Where(attribute => attribute.Name != "SessionId")
                .OrderBy(attribute => attribute.Name)
                .ThenBy(attribute => attribute.Value));

            documentDescriptor.Attributes.ForEach(attribute =>
            {
                if (string.IsNullOrEmpty(attribute.DocumentPart))
                    attribute.DocumentPart = null;

                // The comparison ignores case because the stored value may differ in case from
                // Guid.ToString, which yields lowercase.
                if (attribute.Name == "RootDataSourceId" && attribute.Value.Equals(_dataDbId.ToString(), StringComparison.OrdinalIgnoreCase))
                    attribute.Value = FixedDataDbId.ToString();
            });

            return documentDescriptor;
        }

        private string ReplaceDataDbId(ExportDocument document)
        {
            var xml = Encoding.UTF8.GetString(document.Data);
            // An empty id is skipped, and only the lowercase hyphenated form produced by
            // Guid.ToString is matched and replaced.
            if (_dataDbId != Guid.Empty && xml.Contains(_dataDbId.ToString()))
            {
                return xml.Replace(_dataDbId.ToString(), FixedDataDbId.ToString());
            }
            return xml;
        }

        private void SortComponents(ExportDocument document, XElement documentElement)
        {
            if (document.Descriptor.Category == "View")
            {
                // View children are re-added in the order of each child's Id text once RemoveAll
                // has cleared them.
                var children = XmlUpdateScript.ElementByName(documentElement, "Children");
                if (children != null)
                {
                    var components = children.Elements().Select(el => new Pair<XElement, string>(el, XmlUpdateScript.ElementByName(el, "Id").Value)).ToList();
                    children.RemoveAll();
                    components.OrderBy(component => component.Second).ForEach(component => children.Add(component.First));
                }
            }
        }

        /// <summary>
        /// Folders carry no XML payload, so only the descriptor is normalized.
        /// </summary>
        internal byte[] SerializeFolderDocument(ExportDocument folderDocument)
        {
            folderDocument.Descriptor = GetModifiedDescriptor(folderDocument.Descriptor);
            folderDocument.SetXml(null);
            return TypeConversion.SerializeDataContractToXml(folderDocument);
        }

        /// <summary>
        /// The local database id maps to the fixed id. Otherwise a singleton category's listed id
        /// is used, else the descriptor's own id; for example, category TitleColors always exports
        /// under its table entry.
        /// </summary>
        public Guid GetDocumentId(DocumentDescriptor descriptor)
        {
            if (descriptor.Id == _dataDbId)
            {
                return FixedDataDbId;
            }

            return SingletonDocumentCategoryToId.GetValueOrDefault(descriptor.Category, descriptor.Id);

        }
    }
}
