using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration
{
    /// <summary>
    /// What a generated row mapper class is made from: the row mapper of a document (its
    /// mapping, the fields read from the query rows and where they go in the result record).
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeneratedRowMapperDefinition
    {
        public GeneratedRowMapperDefinition()
        {
        }

        public GeneratedRowMapperDefinition(DataRowMapper explicitMapper)
        {
            ExplicitMapper = explicitMapper;
        }

        /// <summary>
        /// The row mapper the class is generated for.
        /// </summary>
        [DataMember]
        public DataRowMapper ExplicitMapper { get; set; }
    }
}
