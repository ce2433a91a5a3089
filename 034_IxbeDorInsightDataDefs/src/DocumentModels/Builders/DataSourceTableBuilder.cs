/*
 * The builder for data source table documents reports that they refer to no other document, as an
 * empty sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    [DataContract]
    [Serializable]
    public class DataSourceTableBuilder : DocumentBuilderBase<DataSourceTable>
    {
        /// <summary>
        /// A table's fields refer to no other document.
        /// </summary>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(DataSourceTable document, IDocumentStorage storage)
        {
            // An empty array rather than null, so a caller can enumerate the result without a null
            // check.
            return new DocumentReferenceInfo[0];
        }
    }
}
