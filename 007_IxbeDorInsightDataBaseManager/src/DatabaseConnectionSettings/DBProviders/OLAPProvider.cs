/*
 * Connects to Analysis Services through ADOMD.NET. It opens AdomdConnection objects directly from
 * the stored connection string and builds an msolap string, with credentials only when a user is
 * given. It turns an AdomdCommand's cell set into a data reader through OlapDataReader. Every
 * column type name is reported as string.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.DataBaseManager.Adomd;
using IxbeDor.Insight.DBCore;

using Microsoft.AnalysisServices.AdomdClient;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class OLAPProvider : DBProvider
    {
        #region Properties

        public override string ShortName 
        { 
            get 
            {
                return "OLAP";
            } 
        }
        
        public override string VisualRepresentation
        {
            get
            {
                return "ADOMD";
            }
        }

        public override string ConnectionStringTemplate
        {
            get
            {
                return @"provider=msolap;Data Source=;initial catalog=;";
            }
        }

        #endregion

        #region Constructors

        #endregion

        #region Methods

        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            // Unlike the ODBC, OLE DB and ODP providers, this one builds the connection from
            // info.ConnectionString alone and does not call InitConnection. A null info throws
            // ArgumentNullException.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            return new AdomdConnection(info.ConnectionString);
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            return "string";
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            string user = GetParameter(parameters, "User");
            // User ID and Password are added only when User is non-empty. With Host srv, Database
            // Sales and no user, two arguments are added and the shorter template is returned.
            if (!string.IsNullOrEmpty(user))
            {
                arguments.Add(user);
                arguments.Add(GetPasswordString(parameters, hidePassword));
                return "provider=msolap;Data Source={0};initial catalog={1}; User ID={2}; Password={3}";
            }
            return "provider=msolap;Data Source={0};initial catalog={1};";
        }

        public override IDataReader CreateReader(IDbCommand command)
        {
            // A null command, or any command that is not an AdomdCommand, fails the cast and ends
            // in ArgumentException. A matching command is executed as a cell set.
            var adomdCommand = command as AdomdCommand;

            if (adomdCommand != null)
            {
                return new OlapDataReader(adomdCommand.ExecuteCellSet(), false);
            }
            throw new ArgumentException("Command is not AdomdCommand type");
        }

        #endregion
    }
}
