/*
 * Lists the data sources chosen for import, each with its connection entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [DataContract]
    public class SelectedDatasourcesData
    {
        /// <summary>
        /// Both constructors create their lists, so callers such as the XML reader can Add at once
        /// without a null check.
        /// </summary>
        public SelectedDatasourcesData()
        {
            SelectedDatasources = new List<SelectedDatasource>();
        }

        [DataMember]
        public List<SelectedDatasource> SelectedDatasources { get; set; }
    }

    [DataContract]
    public class SelectedDatasource
    {
        public SelectedDatasource()
        {
            ConnectionInfos = new List<ConnectionInfo>();
        }

        [DataMember]
        public Guid DatasourceId { get; set; }
        [DataMember]
        public List<ConnectionInfo> ConnectionInfos { get; set; }
    }
    [DataContract]
    public class ConnectionInfo
    {
        [DataMember]
        public string ConnectionString { get; set; }
        [DataMember]
        public string DatabaseTypeName { get; set; }
        [DataMember]
        public string ProviderName { get; set; }
    }
}
