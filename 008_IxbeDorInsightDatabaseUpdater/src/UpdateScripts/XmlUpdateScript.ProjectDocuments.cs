using System;
using System.Collections.Generic;
using System.Xml;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// The project definitions of the admin storage, each with its XML loaded for editing.
        /// </summary>
        private IEnumerable<Tuple<XMLContainer, XmlDocument>> GetProjectDocuments()
        {
            foreach (var container in _context.AdminStorage.GetContainers(nameof(ProjectDefinition)))
            {
                var xmlContainer = new XMLContainer(container);
                var document = new XmlDocument();
                document.LoadXml(xmlContainer.XML);
                yield return Tuple.Create(xmlContainer, document);
            }
        }
    }
}
