/*
 * Walks view documents during import preparation, going from Children through ViewHolder
 * components and their Views and ViewItem entries to each View element. It then finds that
 * element's project and view identifier and name children. The document storage passed in at
 * construction is exposed for callers.
 */
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public class PrepareImportScriptContainer
    {
        public PrepareImportScriptContainer(IDocumentStorage storage)
        {
            Storage = storage;
        }

        public IDocumentStorage Storage { get; private set; }

        [XmlUpdate("View")]
        [PrepareImportScript]
        public List<XMLContainer> UpdateViewHolderPaths(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, doc =>
            {
                // BaseComponent elements are picked by their xsi:type attribute value ViewHolder,
                // so components of other types are passed over.
                foreach (var element in doc.First("Children").Where("BaseComponent", _xsiType, "ViewHolder").First("Views").Where("ViewItem").First("View"))
                {
                    var projectId = element.First("ProjectId");
                    var projectName = element.First("ProjectName");
                    var viewId = element.First("ViewId");
                    var viewName = element.First("ViewName");
                }
            });
        }

        static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// This is the standard XML Schema instance type attribute, which declares an element's
        /// concrete type.
        /// </summary>
        static readonly XName _xsiType = _xsi + "type";
    }
}
