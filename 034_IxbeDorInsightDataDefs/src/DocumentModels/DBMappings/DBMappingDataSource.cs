using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// A mapping source that reads a table (SourceDocument) of a data source document.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DBMappingDataSource : DBMappingSourceBase
    {
        [DataMember]
        public DocumentReference<DataSource> DataSource { get; set; }

        public override DataSource GetDataSource()
        {
            return DataSource == null ? null : DataSource.Document;
        }
    }
}
