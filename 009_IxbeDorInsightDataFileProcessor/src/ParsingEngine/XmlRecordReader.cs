/*
 * Streams an XML file into flat parsed records. While reading, it tracks per nesting depth the
 * element path, a running id, a child count, the start line and the matching template record. Text
 * and attribute values are gathered in one dictionary keyed by path, such as "/r/item" for text
 * and "/r/item.id" for an attribute. When an element with children closes, its template fields are
 * filled from that dictionary, and it is emitted with the nearest enclosing mapped record as
 * parent. In preview mode the template's records are cleared and rebuilt from the keys found in
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using log4net;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public sealed class XmlRecordReader : TextRecordReader
    {
        public static XmlRecordReader Create(
            string fileName, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger)
        {
            // The extension check ignores case. Null means this reader does not apply, and null is
            // also returned when construction throws.
            if (!fileName.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase)) 
                return null;
            try { return new XmlRecordReader(fileName, template, preview, parsingLogger); }
            catch (Exception ex) { LogManager.GetLogger(typeof(XmlRecordReader)).DebugFormat(
                "XmlRecordReader failed to parse for {0}:\n{1}", fileName, ex); }
            return null;
        }

        private XmlRecordReader(
            string fileName, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger)
            : base(fileName, template, false, parsingLogger)
        {
            // Reads up to SampleSize nodes at once, so malformed XML near the start makes the
            // constructor throw and Create return null.
            using (XmlReader reader = CreateXmlReader())
            {
                for (int i = 0; i < SampleSize && reader.Read(); i++) ;
            }
            PreviewMode = preview;
        }

        private XmlReader CreateXmlReader()
        {
            ResetStream();

            while (Char.IsWhiteSpace((char)Stream.Peek()))
            {
                Stream.Read();
            }

            XmlReader xmlReader = XmlReader.Create(Stream);
            // Positions on the root element, so the loop in GetRecords processes it without
            // calling Read first.
            xmlReader.MoveToContent();

            return xmlReader;
        }

        public RecordDS GetRecord(string name)
        {
            RecordDS record = Template.GetRecord(name);
            if (record != null)
                return record;

            foreach (RecordDS r in Template.Records)
            {
                if (String.IsNullOrEmpty(r.Name))
                    continue;
                // Names that do not start with '/' have spaces turned into '/', and this rewrites
                // the template's own record name; "a b" becomes "a/b".
                if (r.Name[0] != '/')
                    r.Name = r.Name.Replace(' ', '/');
                // Matches by equal path or by path suffix on an element boundary. For name
                // "/r/items/item", the record name "item" matches because '/' precedes it, "tem"
                // does not, and "/item" matches because it starts with '/'.
                if (name.Equals(r.Name, StringComparison.InvariantCultureIgnoreCase)
                    ||
                    (name.EndsWith(r.Name, StringComparison.InvariantCultureIgnoreCase) &&
                     ((r.Name.Length > 1 && r.Name[0] == '/') || (name.Length > r.Name.Length && name[name.Length - r.Name.Length - 1] == '/'))))
                    return r;
            }
            return null;
        }

        public override IEnumerable<ParsedRecord> GetRecords()
        {
            // Clearing the records lets preview rebuild them from this file only.
            if (PreviewMode && Template.Records.Count > 0)
                Template.Records.Clear();
            using (XmlReader reader = CreateXmlReader())
            {
                IXmlLineInfo xmlLine = (IXmlLineInfo) reader;

                // Ids are given to elements in document order, starting at 1, and become RecordId
                // and ParentId.
                int id = 1;

                string name = null;
                List<string> names = new List<string>();
                List<int> ids = new List<int>();
                List<int> hasChildren = new List<int>();
                List<int> lineNumbers = new List<int>();
                List<RecordDS> records = new List<RecordDS>();
                Dictionary<string, string> nameValues = new Dictionary<string, string>();
                Dictionary<string, List<string>> childrenKeys = new Dictionary<string, List<string>>();
                // The first node is handled before any Read, because CreateXmlReader already moved
                // to content.
                for (bool more = !reader.EOF; more; more = reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            ReadRowCount = xmlLine.LineNumber;

                            int depth = reader.Depth;
                            // Every per-depth list is padded or trimmed to exactly depth+1
                            // entries. Index depth is then the current element and lower indexes
                            // are its ancestors, and state left by deeper, already closed elements
                            // is dropped.
                            while (names.Count <= depth)
                                names.Add(null);
                            while (names.Count > depth + 1)
                                names.RemoveAt(names.Count - 1);

                            while (ids.Count < names.Count)
                                ids.Add(0);
                            while (ids.Count > names.Count)
                                ids.RemoveAt(ids.Count - 1);

                            while (hasChildren.Count < names.Count)
                                hasChildren.Add(0);
                            while (hasChildren.Count > names.Count)
                                hasChildren.RemoveAt(hasChildren.Count - 1);

                            while (lineNumbers.Count < names.Count)
                                lineNumbers.Add(0);
                            while (lineNumbers.Count > names.Count)
                                lineNumbers.RemoveAt(lineNumbers.Count - 1);

                            while (records.Count < names.Count)
                                records.Add(null);
                            while (records.Count > names.Count)
                                records.RemoveAt(records.Count - 1);

                            // The root gets "/name"; short-circuiting keeps depth-1 from being
                            // read at depth 0. Otherwise the parent's child count grows and the
                            // path extends, so <r><item> gives "/r" and "/r/item".
                            if ((names.Count == 1) || (names[depth - 1] == null))
                                name = String.Format("/{0}", reader.Name);
                            else
                            {
                                hasChildren[depth - 1]++;
                                name = String.Format("{0}/{1}", names[depth - 1], reader.Name);
                            }
                            names[depth] = name;
                            hasChildren[depth] = 0;
                            lineNumbers[depth] = xmlLine.LineNumber;
                            ids[depth] = id++;
                            records[depth] = GetRecord(name);

                            if (!childrenKeys.TryGetValue(name, out var children))
                            {
                                children = new List<string>();
                                childrenKeys.Add(name, children);
                            }

                            // Values that an earlier element with the same path consumed are
                            // removed, so a second <item> does not inherit the first one's fields.
                            foreach (string key in children.Where(k => nameValues.ContainsKey(k)))
                            {
                                nameValues.Remove(key);
                            }

                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    // Attributes count as children only when the template asks for
                                    // last-level elements as records, which lets a leaf with
                                    // attributes become a record.
                                    if (Template.ParseLastLevelXmlElementsAsRecords) hasChildren[depth]++;

                                    nameValues[String.Format("{0}.{1}", name, reader.Name)] = reader.Value;
                                }
                                reader.MoveToElement();
                            }
                            // A self-closing element produces no EndElement node, so its record
                            // handling runs at once at the same depth.
                            if (reader.IsEmptyElement)
                                goto case XmlNodeType.EndElement;
                            break;
                        case XmlNodeType.EndElement:
                            depth = reader.Depth;
                            name = names[depth];
                            // Only elements with at least one counted child produce records; plain
                            // leaves just contribute values.
                            if (hasChildren[depth] >= 1)
                            {
                                RecordDS record = GetRecord(name);
                                if (PreviewMode)
                                {
                                    if (record == null)
                                        record = Template.AddRecord(name);
                                    List<string> keys = nameValues.Keys.ToList();
                                    keys.Sort();
                                    foreach (string key in keys)
                                    {
                                        // Example for name "/r/item": key "/r/item" gives "$" (own
                                        // text), "/r/item/price" gives "/price" and "/r/item.id"
                                        // gives ".id". Otherwise a key directly under an ancestor
                                        // with no further '/', such as "/r.ver", is kept whole.
                                        string field = key.Equals(name, StringComparison.InvariantCultureIgnoreCase) ? "$"
                                                : key.StartsWith(name, StringComparison.InvariantCultureIgnoreCase) ? key.Substring(name.Length) : null;
                                        for (int i = 1; field == null && depth - i >= 0 && names[depth - i] != null; i++)
                                        {
                                            if (key.StartsWith(names[depth - i], StringComparison.InvariantCultureIgnoreCase) && key.IndexOf('/', names[depth - i].Length) < 0)
                                                field = key;
                                        }
                                        if (field != null && record.GetField(field) == null)
                                            record.AddField(field);
                                    }
                                }

                                // Outside preview only template records with a mapping table are
                                // emitted; in preview the record was created above if missing.
                                if (PreviewMode || (record != null && !String.IsNullOrEmpty(record.MappingTable)))
                                {
                                    string[] values = new string[record.Fields.Count];
                                    children = childrenKeys[name];
                                    for (int i = 0; i < record.Fields.Count; i++)
                                    {
                                        FieldDS field = record.Fields[i];
                                        if (string.IsNullOrEmpty(field.Name)) continue;

                                        // Bare field names are normalized in the template: "price"
                                        // becomes "/price" and "a b" becomes "/a.b".
                                        if (field.Name.IndexOf('.') < 0 && field.Name.IndexOf('/') < 0 && field.Name.IndexOf('$') < 0)
                                            field.Name = "/" + field.Name.Replace(' ', '.');
                                        foreach (KeyValuePair<string, string> kvp in nameValues)
                                        {
                                            string key = kvp.Key;
                                            // A key fills the field when it equals the field name,
                                            // or the field is "$" and the key is the element's own
                                            // path, or the key lies under the element and ends
                                            // with the field name on a '/' or '.' boundary. The
                                            // last matching key in the dictionary wins.
                                            if (!key.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase)
                                                && !(
                                                key.Equals(name, StringComparison.InvariantCultureIgnoreCase) && field.Name == "$"
                                                    || key.StartsWith(name, StringComparison.InvariantCultureIgnoreCase) && key.EndsWith(field.Name, StringComparison.InvariantCultureIgnoreCase)
                                                    && (field.Name[0] == '.' || field.Name[0] == '/' || (key.Length > field.Name.Length && (key[key.Length - field.Name.Length - 1] == '/' || key[key.Length - field.Name.Length - 1] == '.')))))
                                                continue;
                                            values[i] = kvp.Value;
                                            // Consumed keys are remembered per path so the next
                                            // element with this path clears them first.
                                            if (key.StartsWith(name) && !children.Contains(key))
                                                children.Add(key);
                                        }
                                    }

                                    ParsedRecord result = new ParsedRecord(record.Name, values, lineNumbers[reader.Depth], xmlLine.LineNumber - lineNumbers[reader.Depth] + 1, null) { RecordId = ids[depth] };
                                    // The parent is the nearest ancestor whose record is mapped;
                                    // otherwise ParentId stays unset.
                                    for (int i = depth - 1; i >= 0; i--)
                                    {
                                        if (records[i] != null && records[i].IsMapped)
                                        {
                                            result.ParentId = ids[i];
                                            break;
                                        }
                                    }

                                    yield return result;
                                }
                            }
                            break;
                        case XmlNodeType.Text:
                            nameValues[name] = reader.Value;
                            // The last list index is the current element's depth, because the
                            // lists are trimmed when each element starts.
                            if (Template.ParseLastLevelXmlElementsAsRecords) hasChildren[hasChildren.Count - 1]++;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// XML input has no header or footer record.
        /// </summary>
        public override ParsedRecord Header => null;

        public override ParsedRecord Footer => null;
    }


}
