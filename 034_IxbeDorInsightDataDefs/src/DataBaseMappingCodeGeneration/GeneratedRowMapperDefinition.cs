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

        /// <summary>
        /// Items of the result record (those of the row mapper).
        /// </summary>
        public DimensionItemCollection Items
        {
            get { return ExplicitMapper.Items; }
        }

        /// <summary>
        /// Positions of the key fields in the query row.
        /// </summary>
        public IEnumerable<int> GetKeyFields()
        {
            return ExplicitMapper.GetKeyFields();
        }

        /// <summary>
        /// Position in the query row of the field the element mapper reads.
        /// </summary>
        public int GetRealFieldIdx(ElementMapper mapper)
        {
            return ExplicitMapper.GetRealFieldIdx(mapper);
        }
    }
}
