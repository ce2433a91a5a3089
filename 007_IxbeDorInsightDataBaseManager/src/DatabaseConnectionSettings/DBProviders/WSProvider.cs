using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// Classic (ASMX, SOAP) web service; the connection string is the service address.
    /// </summary>
    public class WSProvider : DBProvider
    {
        public const string ProviderName = "WS";

        public override string ShortName
        {
            get { return ProviderName; }
        }

        public override string VisualRepresentation
        {
            get { return "Web Service (ASMX)"; }
        }

        public override string ConnectionStringTemplate
        {
            get { return "http://"; }
        }

        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            return new WSConnection(info);
        }

        /// <summary>
        /// Web service fields carry .NET types, not column types.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The address is kept in Host.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            return "{0}";
        }
    }
}
