/*
 * Reads configuration documents stored as XML blobs in TBLDOCUMENT, over a caller-supplied
 * connection and optional transaction, and turns them into a deploy data source id, a connection
 * description, or an id-to-name map. Each query is a Select filtered on DOCUMENTCATEGORY, plus
 * DOCUMENTID when an id is given, and runs through SQLQueryExecutor. The blob bytes are parsed by
 * an XmlTextReader that drops whitespace nodes. The connection-info path walks the XML with small
 * helpers that wrap XmlReader failures in SerializatorException. The two single-document lookups
 * catch every exception, log it and return Guid.Empty or null, while the listing call lets
 * exceptions propagate.
 */
using IxbeDor.Insight.Common;
using Ixbedor.Insight.InstallManager.Common;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DatabaseManager;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ObsoleteDocumentProvider
    {
        private static ILog _logger = LogManager.GetLogger(typeof (ObsoleteDocumentProvider));

        /// <summary>
        /// Used to run every query and, when it is a CloudConnectionInformation, as the source of
        /// the credentials and application copied into a cloud result.
        /// </summary>
        private ConnectionInformation _connectionInfo;
        private IDbConnection _connection;
        /// <summary>
        /// May be null; it is passed unchanged to every query so reads can join the caller's
        /// transaction.
        /// </summary>
        private IDbTransaction _transaction;

        public ObsoleteDocumentProvider(ConnectionInformation connectionInfo, IDbConnection connection, IDbTransaction transaction = null)
        {
            _connectionInfo = connectionInfo;
            _connection = connection;
            _transaction = transaction;
        }

        /// <summary>
        /// Reads the first SolutionConfigDocument (Guid.Empty means no DOCUMENTID filter) and
        /// returns its namedConnectionId attribute, or Guid.Empty when the row, XML or attribute is
        /// missing or invalid.
        /// </summary>
        public Guid GetDeployDataSourceId()
        {
            Guid dataSourceGuid= Guid.Empty;
            try
            {
                var docData = GetDocumentData("SolutionConfigDocument", Guid.Empty);
                using (var reader = CreateReader(docData))
                {
                    // Moves to the first node; the attribute is read from that node, so it must be
                    // the element carrying namedConnectionId.
                    reader.Read();
                    // The TryParse result is ignored: on a missing or malformed value the out
                    // parameter is Guid.Empty, which is then returned.
                    Guid.TryParse(reader.GetAttribute("namedConnectionId"), out dataSourceGuid);   
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can not read SolutionConfigDocument", ex);
            }

            return dataSourceGuid;
        }

        /// <summary>
        /// Loads the NamedConnectionInfo document with this id; Guid.Empty drops the id filter, so
        /// the first document of the category is used. Any failure is logged and null returned.
        /// </summary>
        public ConnectionInformation GetConnectionByDataSourceId(Guid dataSourceId)
        {
            ConnectionInformation connItem = null;
            try
            {
                var data = GetDocumentData("NamedConnectionInfo", dataSourceId);
                using (var reader = CreateReader(data))
                {
                    // Consumes the wrapper start tag so LoadConnectionInfo starts on the inner
                    // connection element.
                    ReadStartElement(reader, "NamedConnectionInfo");
                    connItem = LoadConnectionInfo(reader);    
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can not read NamedConnectionInfo", ex);
            }

            return connItem;
        }

        public Dictionary<Guid, string> GetAllDataSources()
        {
            return GetDocumentsInfo("NamedConnectionInfo");
        }

        private XmlTextReader CreateReader(byte[] docData)
        {
            return new XmlTextReader(new MemoryStream(docData)) { WhitespaceHandling = WhitespaceHandling.None };
        }

        /// <summary>
        /// Returns DOCUMENTDATA of the first matching row; with no row it returns four zero bytes,
        /// which callers fail to parse as XML and then log.
        /// </summary>
        private byte[] GetDocumentData(string category, Guid id)
        {
            var data = new byte[4];
            var statement = new IxbeDor.Insight.DBCore.SQLLayer.Select("TBLDOCUMENT", "DOCUMENTDATA");

            statement.Where = new IxbeDor.Insight.DBCore.SQLLayer.SQLMathExpression(new IxbeDor.Insight.DBCore.SQLLayer.ISQLOperand[]
                                                 {
                                                     new IxbeDor.Insight.DBCore.SQLLayer.SQLColumn(statement.From, "DOCUMENTCATEGORY"),
                                                     IxbeDor.Insight.DBCore.SQLLayer.SQLOperator.Equal,
                                                     new IxbeDor.Insight.DBCore.SQLLayer.SQLParameter(DbType.String, category)
                                                 });

            if (id != Guid.Empty)
            {
                statement.Where.AddOperands(new IxbeDor.Insight.DBCore.SQLLayer.ISQLOperand[]
                    {
                        IxbeDor.Insight.DBCore.SQLLayer.SQLOperator.And,
                        new IxbeDor.Insight.DBCore.SQLLayer.SQLColumn(statement.From, "DOCUMENTID"),
                        IxbeDor.Insight.DBCore.SQLLayer.SQLOperator.Equal,
                        new IxbeDor.Insight.DBCore.SQLLayer.SQLConstant(id)
                    });
            }

            using (var reader = SQLQueryExecutor.ExecuteReader(_connectionInfo, statement, _connection, _transaction))
            {
                if (reader.Read())
                {
                    // Only the first row is used even if several match.
                    return GetData(reader, 0);
                }
            }

            return data;
        }

        /// <summary>
        /// Maps DOCUMENTID to DOCUMENTNAME for every row of the category. The id is parsed from
        /// GetValue(0).ToString(), so the column may come back as a Guid or as text; a malformed id
        /// makes Guid.Parse throw, and a repeated id makes Add throw.
        /// </summary>
        private Dictionary<Guid, string> GetDocumentsInfo(string category)
        {
            var statement = new IxbeDor.Insight.DBCore.SQLLayer.Select("TBLDOCUMENT", "DOCUMENTID", "DOCUMENTNAME");

            statement.Where = new IxbeDor.Insight.DBCore.SQLLayer.SQLMathExpression(new IxbeDor.Insight.DBCore.SQLLayer.ISQLOperand[]
                                                 {
                                                     new IxbeDor.Insight.DBCore.SQLLayer.SQLColumn(statement.From, "DOCUMENTCATEGORY"),
                                                     IxbeDor.Insight.DBCore.SQLLayer.SQLOperator.Equal,
                                                     new IxbeDor.Insight.DBCore.SQLLayer.SQLParameter(DbType.String, category)
                                                 });

            var docs = new Dictionary<Guid, string>();
            using (var reader = SQLQueryExecutor.ExecuteReader(_connectionInfo, statement, _connection, _transaction))
            {
                while (reader.Read())
                {
                    var id = Guid.Parse(reader.GetValue(0).ToString());
                    var name = reader.GetString(1);
                    docs.Add(id, name);
                }
            }
            return docs;
        }

        /// <summary>
        /// A NULL column yields the same four zero bytes as a missing row; a non-null value must be
        /// a byte array for the cast to succeed.
        /// </summary>
        private byte[] GetData(IDataRecord reader, int dataIndex)
        {
            byte[] data = new byte[4];
            if (!reader.IsDBNull(dataIndex))
            {
                data = (byte[])reader.GetValue(dataIndex);
            }

            return data;
        }

        /// <summary>
        /// Builds a connection from the current element. A CloudConnectionInfo element gives a
        /// cloud connection only when this provider's own connection is cloud; otherwise, including
        /// a CloudConnectionInfo element under a non-cloud provider, the element's
        /// connectionString, connectionType, dbms and UseProxy attributes are read.
        /// </summary>
        private ConnectionInformation LoadConnectionInfo(XmlTextReader reader)
        {
            if (CanReadElement(reader, "CloudConnectionInfo") && _connectionInfo is CloudConnectionInformation)
            {
                var currentSettings = (CloudConnectionInformation)_connectionInfo;

                var userName = currentSettings.UserName;
                var password = currentSettings.Password;
                var projectId = ReadAttributeGuid(reader, "ProjectId");
                // The service stays null if none is registered; the constructor receives it as is.
                GlobalServiceProvider.TryGetService<IAuthenticationServiceUrlChangeService>(out var service);
                // Only ProjectId comes from the document; user name, password and application are
                // taken from the current connection, and "Data DB" is fixed.
                var connectionInformation = new CloudConnectionInformation(userName, password, projectId, "Data DB", currentSettings.Application, service);

                // Steps past the start element after its attributes are read; if the next node is
                // the matching end tag it is consumed, while a self-closing element has no end
                // node to consume.
                reader.Read();

                if (CanReadEndElement(reader, "CloudConnectionInfo"))
                {
                    ReadEndElement(reader);
                }
                return connectionInformation;
            }
            // connectionString is stored encrypted and decrypted here; the other attributes are
            // read as plain text.
            string conStr = ReadAttributeSecureString(reader, "connectionString");
            string conType = ReadAttributeString(reader, "connectionType");
            var connectionInfo = new ConnectionInformation(ReadAttributeString(reader, "dbms"), conType, conStr);
            // UseProxy defaults to false when the attribute is absent.
            connectionInfo.UseProxy = ReadAttributeBool(reader, "UseProxy", false);
            
            reader.Read();
            // Only a closing ConnectionInfo tag is consumed here; any other node is left for the
            // caller.
            if (CanReadEndElement(reader, "ConnectionInfo"))
            {
                ReadEndElement(reader);
            }
            return connectionInfo;
        }

        #region Readers
        #region generic
        /// <summary>
        /// MoveToContent skips declarations, comments and whitespace, and returns from an attribute
        /// to its element, so the name test sees a real content node; true only for a start tag
        /// with that exact name.
        /// </summary>
        private bool CanReadElement(XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            if (reader.Name == elementName && reader.NodeType == XmlNodeType.Element)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any XmlReader failure, such as a different tag name, is rethrown as
        /// SerializatorException.
        /// </summary>
        private void ReadStartElement(XmlReader reader, string expectedTag)
        {
            try
            {
                reader.ReadStartElement(expectedTag);
            }
            catch (Exception ex)
            {
                throw new SerializatorException("Cant read expected StartElement", ex);
            }
        }

        private void ReadEndElement(XmlReader reader)
        {
            try
            {
                reader.ReadEndElement();
            }
            catch (Exception ex)
            {
                throw new SerializatorException("Cant read expected EndElement", ex);
            }
        }

        /// <summary>
        /// Same test as CanReadElement but for the closing tag.
        /// </summary>
        private bool CanReadEndElement(XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            if (reader.Name == elementName && reader.NodeType == XmlNodeType.EndElement)
            {
                return true;
            }
            return false;
        }
        #endregion

        private bool CanReadAttribute(XmlReader reader, string attributeName)
        {
            // When found, MoveToAttribute leaves the reader positioned on that attribute rather
            // than on its element.
            return reader.MoveToAttribute(attributeName);
        }

        private string GetAttribute(XmlReader reader, string attributeTag)
        {
            try
            {
                // Returns null for an absent attribute rather than throwing.
                return reader.GetAttribute(attributeTag);
            }
            catch (Exception ex)
            {
                throw new SerializatorException("Cant get attribute " + attributeTag, ex);
            }
        }

        private string ReadAttributeString(XmlReader reader, string attributeTag)
        {
            return GetAttribute(reader, attributeTag);
        }

        private string ReadAttributeSecureString(XmlReader reader, string attributeTag)
        {
            string value = GetAttribute(reader, attributeTag);
            return CryptoManager.Decrypt(value);
        }

        /// <summary>
        /// An absent attribute passes null to the Guid constructor and a malformed one fails to
        /// parse; both are rethrown as SerializatorException.
        /// </summary>
        private Guid ReadAttributeGuid(XmlReader reader, string attributeTag)
        {
            var guidStr = GetAttribute(reader, attributeTag);
            try
            {
                return new Guid(guidStr);
            }
            catch (Exception ex)
            {
                throw new SerializatorException("Cant get guid in attribute" + attributeTag, ex);
            }
        }

        /// <summary>
        /// Returns defaultValue only when the attribute is absent; a present attribute is parsed by
        /// the overload below.
        /// </summary>
        private bool ReadAttributeBool(XmlReader reader, string attributeTag, bool defaultValue)
        {
            if (CanReadAttribute(reader, attributeTag))
                return ReadAttributeBool(reader, attributeTag);
            return defaultValue;
        }
        private bool ReadAttributeBool(XmlReader reader, string attributeTag)
        {
            string boolStr = GetAttribute(reader, attributeTag);
            try
            {
                // Case-sensitive exact match: "true" gives true, while "True", "1" or a missing
                // value give false.
                return boolStr == "true";
            }
            catch (Exception ex)
            {
                throw new SerializatorException("Cant get bool in attribute" + attributeTag, ex);
            }
        }        
        #endregion
    }
}
