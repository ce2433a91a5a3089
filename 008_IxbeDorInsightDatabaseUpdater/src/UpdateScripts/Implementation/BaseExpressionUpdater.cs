/*
 * Rewrites the expression XML stored in containers by passing every BaseExpressionElement, and
 * optionally every DerivedField, to callbacks supplied by the caller. ProcessDocuments builds an
 * updater and first scans containers in the DB-mapping categories, starting from the DBMapping
 * root sources and following JoinedSources recursively. It then scans MetricDerived containers,
 * looking only at their top-level statement nodes. The callbacks edit the parsed XElement trees in
 * place and return true when they change something, and a container's XML is re-serialized through
 * SetXML only if at least one of them did. DataSource containers are not walked; they are only
 * indexed by id and by name.
 */
using IxbeDor.Insight.DatabaseUpdater.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation
{
    internal class BaseExpressionUpdater
    {
        static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Built in the constructor from the DataSource containers; ToDictionary throws if two of
        /// them share an Id.
        /// </summary>
        Dictionary<Guid, XMLContainer> _dataSourceContanersById;
        /// <summary>
        /// Keyed by container name; when a name repeats, the first container in list order is kept.
        /// </summary>
        Dictionary<string, XMLContainer> _dataSourceContanersByName;
        /// <summary>
        /// This is a deferred LINQ query over the caller's list that excludes DataSource
        /// containers, so it is evaluated again each time a pass enumerates it.
        /// </summary>
        IEnumerable<XMLContainer> _contaners;
        /// <summary>
        /// Called for each BaseExpressionElement and returns true when it modified the element.
        /// </summary>
        private Func<XElement, bool> _processNode;

        /// <summary>
        /// Element names that start an expression subtree; when the walk reaches one, the whole
        /// subtree goes to ProcessStatementNode.
        /// </summary>
        private readonly HashSet<string> _statemetsNodeNames = new HashSet<string>() { "Statement", "Statement_MathExpression", "JoinCondition_MathExpression", "DataFilter_MathExpression", "TimeFilter_MathExpression" };
        /// <summary>
        /// Container categories whose XML holds a DBMapping tree; the match is exact and
        /// case-sensitive.
        /// </summary>
        private readonly HashSet<string> _dbMapingCategories = new HashSet<string>() { "Record", "MetricPool", "MetricStandard", "TranslationTable" };
        /// <summary>
        /// Optional; when it is null, DerivedField elements are still descended into but are not
        /// handed to a callback.
        /// </summary>
        private Func<XElement, bool> _processDerivedField;

        private BaseExpressionUpdater(List<XMLContainer> containers, Func<XElement, bool> processNode, Func<XElement,bool> processDerivedField = null)
        {
            _processNode = processNode;
            _processDerivedField = processDerivedField;
            _contaners = containers.Where(dc => dc.Container.Descriptor.Category != "DataSource");
            var dataSourceContaners = containers.Where(cn => cn.Container.Descriptor.Category == "DataSource").ToArray();
            _dataSourceContanersById = dataSourceContaners.ToDictionary(c => c.Container.Id, cn => cn);
            _dataSourceContanersByName = dataSourceContaners.GroupBy(c => c.Container.Name).ToDictionary(c => c.Key, c => c.First());
        }

        /// <summary>
        /// Walks the statement node and all its children
        /// and applies the node processor to every base expression element.
        /// </summary>
        /// <param name="statementNode"></param>
        private bool ProcessStatementNode(XElement statementNode)
        {
            // Depth-first walk using an explicit stack; children are pushed in document order, so
            // they are visited last-first. Elements nested inside another BaseExpressionElement
            // are offered too, and `|=` still calls the callback after a change has already been
            // recorded.
            bool isChanged = false;
            Stack<XElement> path = new Stack<XElement>();

            path.Push(statementNode);

            while (path.Count > 0)
            {
                var node = path.Pop();
                if (node.Name == "BaseExpressionElement")
                {
                    isChanged |= _processNode(node);
                }

                foreach (var child in node.Elements())
                {
                    path.Push(child);
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Statement-named nodes are passed whole to ProcessStatementNode and not descended here.
        /// DBMappingSourceBase children of JoinedSources are handled by immediate recursion, so
        /// nested sources finish before stacked siblings; other JoinedSources children are skipped.
        /// </summary>
        private bool ProcessDbMappingSource(XElement dBMappingSource)
        {

            bool isChanged = false;
            Stack<XElement> path = new Stack<XElement>();

            path.Push(dBMappingSource);

            while (path.Count > 0)
            {
                var node = path.Pop();

                // This check runs before the statement check, so a DerivedField's own children are
                // still walked afterwards.
                if(node.Name.ToString() == "DerivedField" && _processDerivedField != null)
                {
                    isChanged |= _processDerivedField(node);
                }

                if(_statemetsNodeNames.Contains(node.Name.ToString()))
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
        /// Looks for DBMapping directly under the root and falls back to Root/Template/DBMapping; a
        /// document with neither is parsed but left as it is. XDocument.Parse throws on malformed
        /// XML, which ends the pass.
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
                // Only documents that changed are written back, so untouched containers keep their
                // original XML text.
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
            // Only direct children of the root that have statement names are walked; statements
            // nested deeper are not visited.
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
        /// Runs the DB-mapping pass before the derived-metric pass and returns the same list
        /// instance, whose containers have been updated in place.
        /// </summary>
        public static List<XMLContainer> ProcessDocuments(List<XMLContainer> containers, Func<XElement, bool> processNode, Func<XElement, bool> processDerivedField = null)
        {
            var expressionUpdater = new BaseExpressionUpdater(containers, processNode, processDerivedField);
            expressionUpdater.ProcessDbMapping();
            expressionUpdater.ProcessMetricDerived();
            return containers;
        }
    }
}
