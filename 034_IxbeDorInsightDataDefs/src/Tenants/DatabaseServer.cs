/*
 * A document describing a database server by its connection information. Building, referencing and
 * deletion go through the builder and removal rule named in its serialization attribute.
 * CheckDocument reports a single save error when the fixed default-server id is set to use Windows
 * authentication, and returns an empty list otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.Tenants.Builders;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Tenants
{
    [Serializable]
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DatabaseServer", DocumentBuilder = typeof(DatabaseServerDocumentBuilder),
        RemovalRule = typeof(DatabaseServerDocumentRemovalRule))]
    [DisplayName("Database Server")]
    public class DatabaseServer : BaseMultiTenancyDocument, ICheckDocument
    {
        private ConnectionInformation _connection;

        [DataMember]
        public ConnectionInformation Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        public List<DocumentErrorArgs> CheckDocument(IDocumentStorage repository)
        {
            List<DocumentErrorArgs> result = new List<DocumentErrorArgs>();
            string connStr;
            bool isWinAuth;
            // All conditions must hold for the error: the id must match, the connection and
            // parameters must exist, and the "UseWindowsAuthentification" parameter must be
            // present and parse as true. For example, "True" or "true" yields the error, while
            // "yes" fails parsing and passes.
            if(
                Id == new Guid("{0bc5b476-7399-b40b-d8c8-c3023b526a09}")
                && Connection != null
                && Connection.ConnectionParameters != null
                && Connection.ConnectionParameters.TryGetValue("UseWindowsAuthentification", out connStr)
                && bool.TryParse(connStr, out isWinAuth) && isWinAuth)
            {
                result.AddRange(new List<DocumentErrorArgs> { new DocumentErrorArgs(DocumentError.Save, "The 'Windows authentication' option can't be used.") });
            }
            return result;
        }
    }
}
