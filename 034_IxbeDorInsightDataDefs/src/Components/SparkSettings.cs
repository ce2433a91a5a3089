using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class SparkSettings
    {
        /// <summary>
        /// Drill-down (time dimension) the spark line runs along.
        /// </summary>
        [DataMember]
        public string DrillDownId { get; set; }

        private SparkTimeSettings _sparkTimeSettings = new SparkTimeSettings();

        /// <summary>
        /// Time span of the spark line; never null.
        /// </summary>
        [DataMember]
        public SparkTimeSettings SparkTimeSettings
        {
            get { return _sparkTimeSettings ?? (_sparkTimeSettings = new SparkTimeSettings()); }
            set { _sparkTimeSettings = value; }
        }
    }
}
