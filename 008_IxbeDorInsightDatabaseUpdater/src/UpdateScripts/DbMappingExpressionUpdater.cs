/*
 * Rewrites string constants in the database-mapping expressions of every non-DataSource container,
 * turning single-quoted literal text into plain text. The constructor splits the containers into
 * data sources, indexed by Id and by Name, and all the others.
 * ConvertDirectExpressionToStringExpression walks each remaining document's RootSources.
 * ProcessDbMappingSource recurses through joined sources and decides for each source whether it
 * qualifies, and ProcessStatementNode rewrites matching constant nodes through ProcessDirectValue.
 * A DBMappingDataSource qualifies only when its data source document names one of three database
 * types, which GetDataBaseTypeName reads. A container's XML is written back only when something in
 * it changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.DatabaseUpdater.Core;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    internal class DbMappingExpressionUpdater
    {
        /// <summary>
        /// Namespace of the xsi:type attributes that tell expression elements and mapping sources
        /// apart.
        /// </summary>
        private static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private Dictionary<Guid, XMLContainer> _dataSourceContanersById;
        private Dictionary<string, XMLContainer> _dataSourceContanersByName;
        IEnumerable<XMLContainer> _contaners;

        /// <summary>
        /// Builds the lookups used by isAppropriateDataSource; data-source containers are
        /// themselves never rewritten.
        /// </summary>
        public DbMappingExpressionUpdater(List<XMLContainer> containers)
        {
            // Deferred query over the caller's list, evaluated when
            // ConvertDirectExpressionToStringExpression enumerates it.
            _contaners = containers.Where(dc => dc.Container.Descriptor.Category != "DataSource");

            var dataSourceContaners = containers.Where(cn => cn.Container.Descriptor.Category == "DataSource").ToArray();

            // ToDictionary throws if two data sources share an Id, while the name lookup below
            // keeps only the first container for each name.
            _dataSourceContanersById = dataSourceContaners.ToDictionary(c => c.Container.Id, cn => cn);
            _dataSourceContanersByName = dataSourceContaners.GroupBy(c => c.Container.Name).ToDictionary(c => c.Key, c => c.First());
        }

        /// <summary>
        /// Walks the whole subtree of one statement depth-first with an explicit stack and returns
        /// true if any constant in it was rewritten.
        /// </summary>
        private bool ProcessStatementNode(XElement statementNode)
        {
            bool changed = false;

            Stack<XElement> stack = new Stack<XElement>();
            stack.Push(statementNode);

            while (stack.Count > 0)
            {
                var node = stack.Pop();

                // A node is a candidate only if it is a BaseExpressionElement typed Constant, with
                // Directly 'true', ValueType 'String' and a non-empty DirectValue; every other
                // node is left as it is.
                if (node.Name == "BaseExpressionElement")
                {
                    var typeAttribute = node.Attribute(_xsi + "type");

                    if (typeAttribute != null && typeAttribute.Value == "Constant")
                    {
                        var directly = node.Element("Directly");

                        if (directly != null && directly.Value == "true")
                        {
                            var valueTypeElement = node.Element("ValueType");

                            if (valueTypeElement != null && valueTypeElement.Value == "String")
                            {
                                var directValue = node.Element("DirectValue");

                                if (directValue != null && !string.IsNullOrEmpty(directValue.Value))
                                {
                                    string newValue;

                                    if (ProcessDirectValue(directValue.Value, out newValue))
                                    {
                                        // On success the unquoted text replaces DirectValue,
                                        // Directly becomes 'false', and the node gets
                                        // xml:space='preserve' so that whitespace in the new value
                                        // is marked to be kept.
                                        directValue.Value = newValue;

                                        directly.Value = "false";

                                        node.SetAttributeValue(XNamespace.Xml + "space", "preserve");

                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Children are pushed even after a rewrite, so nested expressions are visited too.
                foreach (var childNode in node.Elements())
                {
                    stack.Push(childNode);
                }
            }

            return changed;
        }

        /// <summary>
        /// Accepts only a whole quoted literal: the outer apostrophes are stripped and each doubled
        /// apostrophe becomes a single one. For example, 'It''s' gives It's and returns true, while
        /// 'a'b' still has a lone apostrophe inside and returns false. Callers pass non-empty text,
        /// which First and Last need, and a lone apostrophe fails the length check.
        /// </summary>
        private bool ProcessDirectValue(string text, out string newText)
        {
            if (text.First() == '\'' && text.Last() == '\'' && text.Length > 1)
            {
                text = text.Substring(1, text.Length - 2);

                // A long run of NUL characters stands in for each doubled apostrophe, so the
                // lone-apostrophe check below does not count escaped ones.
                string tempValue = new string('\x0000', 65535);

                text = text.Replace("\'\'", tempValue);

                if (text.IndexOf('\'') < 0)
                {
                    newText = text.Replace(tempValue, "\'");

                    return true;
                }
            }

            // When false is returned, the caller ignores newText.
            newText = text;
            return false;
        }

        /// <summary>
        /// Returns true if any statement in this source or in its joined sources changed. Joined
        /// sources are judged on their own, so a qualifying source nested under a non-qualifying
        /// one is still rewritten.
        /// </summary>
        private bool ProcessDbMappingSource(XElement dBMappingSource)
        {
            var changed = false;

            Stack<XElement> stack = new Stack<XElement>();
            stack.Push(dBMappingSource);

            var isAppropriateDataSource = this.isAppropriateDataSource(dBMappingSource);

            HashSet<string> statementNodeNames =
                new HashSet<string> { "Statement", "Statement_MathExpression", "JoinCondition_MathExpression", "DataFilter_MathExpression", "TimeFilter_MathExpression" };

            while (stack.Count > 0)
            {
                var node = stack.Pop();

                // A statement node is handed over whole and its children are not pushed here,
                // because ProcessStatementNode already walks them.
                if (isAppropriateDataSource && statementNodeNames.Contains(node.Name.ToString()))
                {
                    changed |= ProcessStatementNode(node);
                }
                else
                {
                    foreach (var childNode in node.Elements())
                    {
                        // Joined sources are followed even when this source does not qualify.
                        // Other children are descended into only when it does, so for a
                        // non-qualifying source only its direct JoinedSources children are
                        // examined.
                        if (childNode.Name == "JoinedSources")
                        {
                            foreach (var joinedSource in childNode.Elements("DBMappingSourceBase"))
                            {
                                changed |= ProcessDbMappingSource(joinedSource);
                            }
                        }
                        else if (isAppropriateDataSource)
                        {
                            stack.Push(childNode);
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// True for the seven document-model mapping types, named DBMappingSourceOf plus the type
        /// name. Also true for a DBMappingDataSource whose referenced data source uses MS SQL
        /// Server, Oracle or MySql 5, compared case-insensitively.
        /// </summary>
        private bool isAppropriateDataSource(XElement dBMappingSource)
        {
            var dbMappingTypes = new[]
            {
                typeof(DataDefs.DocumentModels.RecordDocument),
                typeof(DataDefs.DocumentModels.TranslationTable),
                typeof(DataDefs.DocumentModels.MetricPool),
                typeof(DataDefs.DocumentModels.StandardMetric),
                typeof(DataDefs.DocumentModels.DerivedMetric),
                typeof(DataDefs.DocumentModels.ProcessMetric),
                typeof(DataDefs.DocumentModels.OlapMetric)
            }.Select(t => "DBMappingSourceOf" + t.Name).ToHashSet();

            var typeAttribute = dBMappingSource.Attribute(_xsi + "type");

            if (typeAttribute != null)
            {
                if (dbMappingTypes.Contains(typeAttribute.Value))
                    return true;

                if (typeAttribute.Value == "DBMappingDataSource")
                {
                    var dataSourceElem = dBMappingSource.Element("DataSource");
                    if (dataSourceElem != null)
                    {
                        var idAttr = dataSourceElem.Attribute("Id");
                        var nameAttr = dataSourceElem.Attribute("Name");

                        // If the Id does not parse, id stays Guid.Empty, and the Name lookup is
                        // tried when no data source has that Id.
                        Guid.TryParse(idAttr.Value, out var id);

                        if (_dataSourceContanersById.TryGetValue(id, out var dataSourceDocumentContaner) || _dataSourceContanersByName.TryGetValue(nameAttr.Value, out dataSourceDocumentContaner))
                        {
                            // Both lookups hold only DataSource containers, so any entry found
                            // here passes this check.
                            if (dataSourceDocumentContaner.Container.Descriptor.Category == "DataSource")
                            {
                                // Both sides are upper-cased with the invariant culture, so for
                                // example 'oracle' matches 'Oracle'.
                                var dataBaseType = GetDataBaseTypeName(dataSourceDocumentContaner).ToUpper(CultureInfo.InvariantCulture);
                                var appropriateDataBaseTypes = new[]
                                {
                                    "MS SQL Server", "Oracle", "MySql 5"
                                }.Select(s => s.ToUpper(CultureInfo.InvariantCulture)).ToHashSet();

                                return appropriateDataBaseTypes.Contains(dataBaseType); 
                            }
                        }
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Reads DatabaseName from the first Root/Connections/ConnectionContainer/Connection
        /// element. A Connection with no non-empty DatabaseName counts as MS SQL Server. If any
        /// element on that path is missing, the empty string is returned, which matches no allowed
        /// type.
        /// </summary>
        private string GetDataBaseTypeName(XMLContainer dataSourceDocumentContaner)
        {
            var doc = XDocument.Parse(dataSourceDocumentContaner.XML);

            if (doc.Root != null)
            {
                var connectionsElem = doc.Root.Element("Connections");

                if (connectionsElem != null)
                {
                    var ccElem = connectionsElem.Element("ConnectionContainer");

                    if (ccElem != null)
                    {
                        var connectionElem = ccElem.Element("Connection");

                        if (connectionElem != null)
                        {
                            var dataBaseTypeAttr = connectionElem.Attribute("DatabaseName");

                            if (dataBaseTypeAttr == null || string.IsNullOrEmpty(dataBaseTypeAttr.Value))
                                return "MS SQL Server";

                            return dataBaseTypeAttr.Value;
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Rewrites the mapping of each non-DataSource container and calls SetXML only for
        /// containers that changed.
        /// </summary>
        public void ConvertDirectExpressionToStringExpression()
        {
            foreach (var container in _contaners.Where(dc => dc.Container.Descriptor.Category != "DataSource"))
            {
                var doc = XDocument.Parse(container.XML);

                bool changed = false;

                if (doc.Root != null)
                {
                    var dbMapping = doc.Root.Element("DBMapping");

                    // The DBMapping element sits either directly under the root or under a
                    // Template element.
                    if (dbMapping == null)
                    {
                        var templateElement = doc.Root.Element("Template");

                        if (templateElement != null)
                            dbMapping = templateElement.Element("DBMapping");
                    }

                    if (dbMapping != null)
                    {
                        var rootSources = dbMapping.Element("RootSources");

                        if (rootSources != null)
                        {
                            foreach (var childNode in rootSources.Elements("DBMappingSourceBase"))
                            {
                                changed |= ProcessDbMappingSource(childNode);
                            }
                        }
                    }
                }

                if (changed)
                    container.SetXML(doc.ToString());
            }
        }
    }
}
