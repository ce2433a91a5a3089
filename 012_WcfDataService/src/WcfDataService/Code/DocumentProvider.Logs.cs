using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.Storage;

namespace WcfDataService.Code
{
    public partial class DocumentProvider
    {
        /// <summary>
        /// The server log entries of the project's data database the filter selects.
        /// </summary>
        public List<LogItem> GetLogs(ComponentToken token, LogItemsFilter filter)
        {
            return ServerLogger.ReadLog(filter, GetDataConnection(token));
        }

        /// <summary>
        /// Saves the file processor item as a document of the project.
        /// </summary>
        public void SaveHierarchicalElement(ComponentToken token, HierarchicalElementDS hierarchicalElement)
        {
            SaveDocument(token, hierarchicalElement);
        }
    }
}
