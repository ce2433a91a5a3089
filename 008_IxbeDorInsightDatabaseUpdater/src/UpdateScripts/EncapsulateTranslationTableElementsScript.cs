/*
 * Writes the rows of each static translation table into that table's own document and gathers
 * per-locale text translations from them. The abstract base parses a table's XML and builds its
 * item descriptions. It asks the subclass, through GetElements, for the default rows and
 * serializes them into a new StaticElements element. Then, for every custom locale, it pairs
 * default and localized rows by ItemId to fill LocalizationValues, a map from locale to default
 * text to translated text. ExportEncapsulateTTElementsScript runs this over an export XDocument:
 * for each translation-table document it reads the TranslationTableElements block into
 * _currentElements, which GetElements serves by locale key, and at the end it merges
 * LocalizationValues into the export's LocalizationTables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.TranslationTables;
using log4net;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Subclasses supply rows through GetElements, and when ProcessTT runs they must be ready to
    /// answer for the empty locale and for each custom locale.
    /// </summary>
    public abstract class EncapsulateTranslationTableElementsScript
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(EncapsulateTranslationTableElementsScript));

        /// <summary>
        /// Called with string.Empty for the default rows and with each custom locale name for
        /// localized rows; dbName and attributes describe the table being processed.
        /// </summary>
        protected abstract List<TranslationTableElement> GetElements(string locale, string dbName, DimensionItemCollection attributes);

        /// <summary>
        /// Locales for which AddLocalization builds translation maps; the default rows are
        /// requested separately with an empty locale.
        /// </summary>
        private readonly List<string> _customLocales;

        protected EncapsulateTranslationTableElementsScript(List<string> customLocales)
        {
            this._customLocales = customLocales;
            this.LocalizationValues = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Accumulates over every table this instance processes; a later table overwrites an
        /// earlier entry for the same default text.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> LocalizationValues { get; private set; }

        /// <summary>
        /// The XML is written back whenever the document has a root, even when the table is not
        /// static and nothing was added.
        /// </summary>
        protected void ProcessTT(XMLContainer tt)
        {                
            var doc = XDocument.Parse(tt.XML);

            if (doc.Root != null)
            {
                var tableKind = doc.Root.Element("TableKind");
                // Only static tables that have a DBName attribute get StaticElements and
                // localization.
                if (tableKind != null && tableKind.Value == "Static")
                {
                    var dbNameAttr = doc.Root.Attribute("DBName");

                    if (dbNameAttr != null)
                    {
                        var items = new DimensionItemCollection();

                        // Each child of Items becomes a DimensionItem; Type is parsed
                        // case-insensitively, so 'string' and 'String' both give ETypeKind.String.
                        foreach (var itemElem in doc.Root.Element("Items").Elements())
                        {
                            var itemIdAttr = itemElem.Attribute("Id");
                            var itemDBNameAttr = itemElem.Attribute("DBName");
                            var itemTypeAttr = itemElem.Attribute("Type");

                            var id = itemIdAttr.Value;
                            var dBName = itemDBNameAttr.Value;
                            var type = ((ETypeKind)Enum.Parse(typeof(ETypeKind), itemTypeAttr.Value, true));

                            items.Add(new DimensionItem { Id = id, DBName = dBName, Type = type });
                        }

                        var elements = this.GetElements(string.Empty, dbNameAttr.Value, items);

                        // Each row is serialized as its own element inside a single StaticElements
                        // element that CreateWriter appends to the root.
                        var serializer = new XmlSerializer(typeof(TranslationTableElement));

                        using (var writer = doc.Root.CreateWriter())
                        {
                            writer.WriteStartElement("StaticElements");

                            elements.ForEach(element => serializer.Serialize(writer, element));

                            writer.WriteEndElement();
                        }

                        // Uses the same items and default rows, so localized rows are matched
                        // against exactly what was just written.
                        this.AddLocalization(dbNameAttr.Value, items, elements);
                    }
                }

                tt.SetXML(doc.ToString());
            }
        }      

        /// <summary>
        /// For each custom locale, pairs every default row with the localized row that has the same
        /// ItemId, or with none. For every String item except the one with Id 'Item Id', it records
        /// trimmed default text to trimmed localized text when both are non-empty. Example: default
        /// Name 'Red' and localized Name 'Rot' give map['Red'] = 'Rot'.
        /// </summary>
        private void AddLocalization(string dbName, DimensionItemCollection items, List<TranslationTableElement> defaultElements)
        {
            foreach (var locale in _customLocales)
            {
                var localizationMap = LocalizationValues.GetOrAdd(locale, () => new Dictionary<string, string>());

                // Rows without an ItemId are skipped on both sides; two localized rows with the
                // same ItemId make ToDictionary throw.
                var localeElements = this.GetElements(locale, dbName, items).Where(element => element.ItemId != null).ToDictionary(element => element.ItemId, element => element);

                // A default row with no localized counterpart gets a null Second, which the
                // null-conditional below turns into an empty value, so it adds no entry.
                var elements = defaultElements.Where(element => element.ItemId != null).Select(element => new Pair<TranslationTableElement, TranslationTableElement>(element, localeElements.GetValueOrDefault(element.ItemId))).ToList();

                foreach (var item in items)
                {
                    if (item.Id != "Item Id" && item.Type == ETypeKind.String)
                    {
                        foreach (var element in elements)
                        {
                            string defaultValue = (element.First.GetValueOrDefault(item.Id) as string ?? string.Empty).Trim();
                            string localeValue = (element.Second?.GetValueOrDefault(item.Id) as string ?? string.Empty).Trim();

                            if (!string.IsNullOrEmpty(defaultValue) && !string.IsNullOrEmpty(localeValue))
                            {
                                // When the same default text appears in several rows or items, the
                                // last pair visited wins.
                                localizationMap[defaultValue] = localeValue;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the base conversion over an export file, where each translation table carries its rows
    /// in a TranslationTableElements block that is read, removed from the export and served to
    /// ProcessTT through GetElements.
    /// </summary>
    public class ExportEncapsulateTTElementsScript : EncapsulateTranslationTableElementsScript
    {
        private readonly XDocument _doc;

        /// <summary>
        /// Rows of the table being processed, keyed by locale, with the empty key holding the
        /// default rows. Update sets it before each ProcessTT call, and only GetElements reads it.
        /// </summary>
        private Dictionary<string, List<TranslationTableElement>> _currentElements;

        public ExportEncapsulateTTElementsScript(XDocument doc) 
            : base(GetLocales(doc))
        {
            _doc = doc;
        }

        /// <summary>
        /// The custom locales are the non-empty Key values of the LocalizationTables entries,
        /// collected before the base constructor runs, so they stay fixed for the instance.
        /// </summary>
        private static List<string> GetLocales(XDocument doc)
        {
            var result = new List<string> { };

            if (doc.Root != null)
            {
                var localizationTables = XmlUpdateScript.ElementByName(doc.Root, "LocalizationTables");

                if (localizationTables != null)
                {
                    foreach (var container in localizationTables.Elements())
                    {
                        var keyElem = XmlUpdateScript.ElementByName(container, "Key");

                        if (keyElem != null && !string.IsNullOrEmpty(keyElem.Value))
                        {
                            result.Add(keyElem.Value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Processes every translation-table document. A failure in one table is logged and the
        /// loop moves on, and the gathered translations are merged only after all documents are
        /// done.
        /// </summary>
        public void Update()
        {
            if (_doc.Root != null)
            {
                var documents = XmlUpdateScript.ElementByName(this._doc.Root, "Documents");

                if (documents != null)
                {
                    foreach (var document in documents.Elements())
                    {
                        var descriptorElement = XmlUpdateScript.ElementByName(document, "Descriptor");

                        var dataElement = XmlUpdateScript.ElementByName(document, "Data");

                        if (descriptorElement != null && dataElement != null)
                        {
                            var descriptor = XmlUpdateScript.GetDescriptor(descriptorElement);

                            if (descriptor.Category == "TranslationTable")
                            {
                                // The Data element holds the document content as Base64.
                                var documentContaner = new DocumentContainer(descriptor, Convert.FromBase64String(dataElement.Value));

                                try
                                {
                                    var translationTableElements = XmlUpdateScript.ElementByName(document, "TranslationTableElements");

                                    if (translationTableElements != null)
                                    {
                                        // _currentElements must be filled before ProcessTT asks
                                        // GetElements for rows; a table without a
                                        // TranslationTableElements block is not processed at all.
                                        this._currentElements = this.GetExportElements(translationTableElements);

                                        // Once its rows are read, the block is detached from the
                                        // export.
                                        translationTableElements.Remove();

                                        this.ProcessTT(new XMLContainer(documentContaner, dataElement, null));
                                    }
                                }
                                catch (Exception exception)
                                {
                                    _logger.Error("Error while process tt '" + descriptor.Name + "'", exception);
                                }
                            }
                        }
                    }

                    this.AddLocalizationItems();
                }
            }
        }

        /// <summary>
        /// Works on copies of the locale maps, so the entries removed while merging do not change
        /// LocalizationValues. Each locale key is removed once handled, so when two
        /// LocalizationTables entries share a key only the first gets translations, and locales
        /// without a table are dropped.
        /// </summary>
        private void AddLocalizationItems()
        {
            var localizationValues = new Dictionary<string, Dictionary<string, string>>();

            this.LocalizationValues.ForEach(item => localizationValues[item.Key] = new Dictionary<string, string>(item.Value));

            var localizationTables = XmlUpdateScript.ElementByName(this._doc.Root, "LocalizationTables");            

            if (localizationTables != null)
            {
                foreach (var containerXml in localizationTables.Elements())
                {
                    var keyElem = XmlUpdateScript.ElementByName(containerXml, "Key");

                    if (keyElem != null && !string.IsNullOrEmpty(keyElem.Value) && localizationValues.TryGetValue(keyElem.Value, out var localizationMap))
                    {
                        localizationValues.Remove(keyElem.Value);

                        AddLocalizationItems(containerXml, localizationMap);
                    }
                }
            }
        }

        /// <summary>
        /// Existing entries are matched by trimmed key. A matched entry is removed from the map,
        /// and its Value is filled only if it is blank, so a translation already in the export is
        /// kept. Whatever remains in the map is appended afterwards as new entries.
        /// </summary>
        private static void AddLocalizationItems(XElement localizationTable, Dictionary<string, string> localizationMap)
        {
            var localeItems = XmlUpdateScript.ElementByName(localizationTable, "Value");

            if (localeItems != null)
            {
                foreach (var itemElement in localeItems.Elements())
                {
                    var keyElem = XmlUpdateScript.ElementByName(itemElement, "Key");

                    var key = keyElem.Value.Trim();

                    if (localizationMap.TryGetValue(key, out var localization))
                    {
                        localizationMap.Remove(key);

                        var valueElem = XmlUpdateScript.ElementByName(itemElement, "Value");

                        if (string.IsNullOrEmpty(valueElem.Value.Trim()) && !string.IsNullOrEmpty(localization))
                        {
                            valueElem.Value = localization;
                        }
                    }
                }

                AddLocalizationItems(localizationMap, localeItems);
            }
        }

        /// <summary>
        /// Each new entry is written as a serialized string-to-string dictionary item in the
        /// DataContract arrays namespace; keys and values are trimmed, and empty keys are skipped.
        /// </summary>
        private static void AddLocalizationItems(Dictionary<string, string> localizationMap, XElement localeItems)
        {
            foreach (var item in localizationMap)
            {
                if (!string.IsNullOrEmpty(item.Key))
                {
                    var keyValueOfstringstring = new XElement(XName.Get("KeyValueOfstringstring", "http://schemas.microsoft.com/2003/10/Serialization/Arrays"));

                    localeItems.Add(keyValueOfstringstring);

                    keyValueOfstringstring.Add(new XElement(XName.Get("Key", "http://schemas.microsoft.com/2003/10/Serialization/Arrays"), item.Key.Trim()));
                    keyValueOfstringstring.Add(new XElement(XName.Get("Value", "http://schemas.microsoft.com/2003/10/Serialization/Arrays"), item.Value.Trim()));
                }
            }
        }

        /// <summary>
        /// Parses the exported block: each child is a locale entry whose Key, empty when absent and
        /// so meaning the default rows, maps to the rows read from its Value. A repeated key
        /// replaces the earlier list.
        /// </summary>
        private Dictionary<string, List<TranslationTableElement>> GetExportElements(XElement translationTableElements)
        {
            var tableElements = new Dictionary<string, List<TranslationTableElement>>();

            foreach (var translationTableElementContainer in translationTableElements.Elements())
            {
                var elements = new List<TranslationTableElement>();

                var keyElem = XmlUpdateScript.ElementByName(translationTableElementContainer, "Key");

                tableElements[keyElem != null ? keyElem.Value : string.Empty] = elements;

                var valueElem = XmlUpdateScript.ElementByName(translationTableElementContainer, "Value");

                if (valueElem != null)
                {
                    foreach (var translationTableElementXml in valueElem.Elements())
                    {
                        TranslationTableElement element = new TranslationTableElement();

                        // A row is kept even when it has no Items, which gives an empty element.
                        elements.Add(element);

                        var itemsContainer = XmlUpdateScript.ElementByName(translationTableElementXml, "Items");

                        if (itemsContainer != null)
                        {
                            foreach (var itemXml in itemsContainer.Elements())
                            {
                                var fieldNameElem = XmlUpdateScript.ElementByName(itemXml, "FieldName");
                                var valueElem1 = XmlUpdateScript.ElementByName(itemXml, "Value");
                                var valueTypeElem1 = XmlUpdateScript.ElementByName(itemXml, "ValueType");

                                if (fieldNameElem != null)
                                {
                                    var valueString = valueElem1 != null ? valueElem1.Value : null;

                                    // Empty values become null before conversion.
                                    valueString = string.IsNullOrEmpty(valueString) ? null : valueString;

                                    // A missing or unrecognized ValueType falls back to String.
                                    if (!Enum.TryParse(valueTypeElem1 != null ? valueTypeElem1.Value : null, true, out ETypeKind valueType))
                                        valueType = ETypeKind.String;

                                    element[fieldNameElem.Value] = Common.TypeUtils.TypeConversion.CastObjectToAdapterType(valueString, valueType);
                                }
                            }
                        }
                    }
                }
            }

            return tableElements;
        }

        /// <summary>
        /// Returns the current table's rows for the locale, or a new empty list when that locale
        /// has none; the stored list itself is returned, not a copy.
        /// </summary>
        protected override List<TranslationTableElement> GetElements(string locale, string dbName, DimensionItemCollection attributes)
        {
            var result = this._currentElements != null ? this._currentElements.GetValueOrDefault(locale) : null;

            if (result == null)
            {
                result = new List<TranslationTableElement>();
            }

            return result;         
        }
    }   
}
