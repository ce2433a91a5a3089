/*
 * Converts string constants marked as direct into direct expression operands throughout the
 * expression XML of containers. Containers in the DB-mapping categories are searched from their
 * DBMapping root sources through nested JoinedSources; MetricDerived containers are then searched
 * through their top-level statement nodes. ProcessStatementNode makes the edit on each qualifying
 * BaseExpressionElement. A container is re-serialized through SetXML only when at least one edit
 * happened. A converted element no longer has type Constant, so running the update again leaves it
 * unchanged.
 */
using IxbeDor.Insight.DatabaseUpdater.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation
{
    internal class DirectExpressionUpdater
    {
        /// <summary>
        /// Namespace for the xsi:type attribute read below and the xsi:nil attribute written on
        /// First.
        /// </summary>
        static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// ToDictionary throws if two DataSource containers share an Id.
        /// </summary>
        Dictionary<Guid, XMLContainer> _dataSourceContanersById;
        /// <summary>
        /// When a name repeats, the first container in list order is kept.
        /// </summary>
        Dictionary<string, XMLContainer> _dataSourceContanersByName;
        /// <summary>
        /// Deferred query over the caller's list that leaves out DataSource containers.
        /// </summary>
        IEnumerable<XMLContainer> _contaners;

        /// <summary>
        /// Names of elements whose subtrees are searched for BaseExpressionElement nodes.
        /// </summary>
        private readonly HashSet<string> _statemetsNodeNames = new HashSet<string>() { "Statement", "Statement_MathExpression", "JoinCondition_MathExpression", "DataFilter_MathExpression", "TimeFilter_MathExpression" };
        private readonly HashSet<string> _dbMapingCategories = new HashSet<string>() { "Record", "MetricPool", "MetricStandard", "TranslationTable" };

        private DirectExpressionUpdater(List<XMLContainer> containers)
        {
            _contaners = containers.Where(dc => dc.Container.Descriptor.Category != "DataSource");
            var dataSourceContaners = containers.Where(cn => cn.Container.Descriptor.Category == "DataSource").ToArray();
            _dataSourceContanersById = dataSourceContaners.ToDictionary(c => c.Container.Id, cn => cn);
            _dataSourceContanersByName = dataSourceContaners.GroupBy(c => c.Container.Name).ToDictionary(c => c.Key, c => c.First());
        }

        /// <summary>
        /// Walks the statement node and all its children
        /// and turns direct string constants into direct expression operands.
        /// </summary>
        /// <param name="statementNode"></param>
        private bool ProcessStatementNode(XElement statementNode)
        {
            // Depth-first walk with an explicit stack; nodes nested inside a converted element are
            // still visited.
            bool isChanged = false;
            Stack<XElement> path = new Stack<XElement>();

            path.Push(statementNode);

            while (path.Count > 0)
            {
                var node = path.Pop();
                if (node.Name == "BaseExpressionElement")
                {
                    // convert direct string constant to direct expression operand
                    var xt = node.Attribute(_xsi + "type");
                    // All three tests are exact, case-sensitive string comparisons; for example,
                    // Directly "True" or ValueType "string" leaves the element unchanged.
                    if (xt != null && xt.Value == "Constant")
                    {
                        var dl = node.Element("Directly");
                        if (dl != null && dl.Value == "true")
                        {
                            var ct = node.Element("ValueType");
                            if (ct != null && ct.Value == "String")
                            {
                                // Set before the edit, because reaching this point always changes
                                // the element.
                                isChanged = true;
                                var el = node.Element("DirectValue");
                                // A missing DirectValue produces an empty Second element instead
                                // of skipping the conversion.
                                string value = "";
                                if(el != null)
                                {
                                    value = el.Value;
                                    el.Remove();
                                }
                                // ValueType is kept; only Directly and DirectValue are removed.
                                dl.Remove();
                                xt.Value = "DirectExpressionOperand";
                                // Example: an element with type Constant, Directly true, ValueType
                                // String and DirectValue abc becomes type DirectExpressionOperand.
                                // It keeps ValueType and gains
                                // Values/PairOfNullableOfEDatabaseTypeString, with First marked
                                // xsi:nil="true" and Second holding "abc".
                                node.Add(new XElement("Values",
                                    new XElement("PairOfNullableOfEDatabaseTypeString",
                                        new XElement("First", new XAttribute(_xsi +"nil", "true")),
                                        new XElement("Second", value))));
                            }

                        }

                    }

                }

                // Children are read after the edit, so the new Values element is pushed as well;
                // it holds no BaseExpressionElement, so nothing else changes.
                foreach (var child in node.Elements())
                {
                    path.Push(child);
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Statement-named nodes are passed whole to ProcessStatementNode. DBMappingSourceBase
        /// children of JoinedSources are processed by immediate recursion, and other JoinedSources
        /// children are skipped.
        /// </summary>
        private bool ProcessDbMappingSource(XElement dBMappingSource)
        {

            bool isChanged = false;
            Stack<XElement> path = new Stack<XElement>();

            path.Push(dBMappingSource);

            while (path.Count > 0)
            {
                var node = path.Pop();

                if (_statemetsNodeNames.Contains(node.Name.ToString()))
                {
                    isChanged |= ProcessStatementNode(node);
                }
                else
                {
                    foreach (var child in node.Elements())
                    {
                        if (child.Name == "JoinedSources")
                        {

                            foreach (var js in child.Elements("DBMappingSourceBase"))
                            {
                                isChanged |= ProcessDbMappingSource(js);
                            }
                        }
                        else
                        {
                            path.Push(child);
                        }
                    }
                }
            }

            return isChanged;

        }

        /// <summary>
        /// Uses DBMapping under the root, or else under Root/Template; documents with neither are
        /// skipped. XDocument.Parse throws on malformed XML, which ends the pass.
        /// </summary>
        private void ProcessDbMapping()
        {
            foreach (var dc in _contaners.Where(dc => IsDbMapping(dc)))
            {
                var cxdc = System.Xml.Linq.XDocument.Parse(dc.XML);
                var isChanged = false;
                if (cxdc.Root != null)
                {
                    var dBMapping = cxdc.Root.Element("DBMapping");
                    if (dBMapping == null)
                    {
                        var template = cxdc.Root.Element("Template");
                        if (template != null)
                            dBMapping = template.Element("DBMapping");
                    }

                    if (dBMapping != null)
                    {
                        var rootSources = dBMapping.Element("RootSources");
                        if (rootSources != null)
                        {
                            foreach (var dbMappingSource in rootSources.Elements("DBMappingSourceBase"))
                            {
                                isChanged |= ProcessDbMappingSource(dbMappingSource);
                            }
                        }
                    }
                }
                // Documents that did not change keep their original text.
                if (isChanged)
                {
                    dc.SetXML(cxdc.ToString());
                }
            }
        }

        private bool IsDbMapping(XMLContainer dc)
        {
            return _dbMapingCategories.Contains(dc.Container.Descriptor.Category);
        }

        /// <summary>
        /// Process statement nodes of all derived metrics
        /// </summary>
        private void ProcessMetricDerived()
        {
            // Only statement elements directly under the root are searched.
            foreach (var dc in _contaners.Where(dc => dc.Container.Descriptor.Category == "MetricDerived"))
            {
                var isChanged = false;
                var cxdc = System.Xml.Linq.XDocument.Parse(dc.XML);
                if (cxdc.Root != null)
                {
                    foreach (var child in cxdc.Root.Elements())
                    {
                        if (_statemetsNodeNames.Contains(child.Name.ToString()))
                        {
                            isChanged |= ProcessStatementNode(child);
                        }
                    }
                }
                if (isChanged)
                {
                    dc.SetXML(cxdc.ToString());
                }
            }
        }

        /// <summary>
        /// Updates the containers in place and returns nothing, unlike
        /// BaseExpressionUpdater.ProcessDocuments, which returns the list.
        /// </summary>
        public static void ProcessDocuments(List<XMLContainer> containers)
        {
            var expressionUpdater = new DirectExpressionUpdater(containers);
            expressionUpdater.ProcessDbMapping();
            expressionUpdater.ProcessMetricDerived();
        }
    }
}
