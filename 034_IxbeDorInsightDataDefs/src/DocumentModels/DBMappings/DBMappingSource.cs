using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// A mapping source that reads another document of the project (a record, metric, process...).
    /// With a configuration the document is read from the deploy data source; without one (on
    /// demand) from the document's own source.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DBMappingSource<T> : DBMappingSourceBase, IDeploySourceHolder where T : DocumentBase
    {
        [DataMember]
        public SolutionConfiguration Configuration { get; set; }

        /// <summary>
        /// The deploy data source, set by the document builders after loading; not stored.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DataSource DeploySource { get; set; }

        public override DataSource GetDataSource()
        {
            if (Configuration != null)
            {
                return DeploySource ?? (Configuration.DataSource == null ? null : Configuration.DataSource.Document);
            }

            var document = SourceDocument == null ? null : SourceDocument.Document as IDBMappingDocument;
            return document == null || document.DBMapping == null ? DeploySource : document.DBMapping.GetBaseConnection();
        }
    }
}
