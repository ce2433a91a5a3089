/*
 * A query text paired with the database type it targets. Only the type's name is serialized, and
 * DatabaseType is rebuilt from that name through DBManager settings when the name is set.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class TypedQuery
    {
        private DBCore.EDatabaseType? _databaseType;
        private string _databaseTypeName;

        [DataMember]
        public string DatabaseTypeName
        {
            get { return this._databaseTypeName; }
            // Setting the name, including during deserialization, looks the type up in DBManager
            // settings. A null or empty name leaves DatabaseType null, which marks the default
            // query.
            set
            {
                this._databaseTypeName = value;
                this._databaseType = null;
                if (!String.IsNullOrEmpty(this._databaseTypeName))
                    this._databaseType = DBCore.DBManager.Instance.GetSettings(this._databaseTypeName).DatabaseType;
            }
        }

        /// <summary>
        /// Setting this directly does not change DatabaseTypeName, so the two can disagree until
        /// the name is set again.
        /// </summary>
        [XmlIgnore]
        public DBCore.EDatabaseType? DatabaseType
        {
            get { return this._databaseType; }
            set { this._databaseType = value; }
        }

        private string _query;

        [DataMember]
        public string Query
        {
            get { return this._query; }
            set { this._query = value; }
        }

        public TypedQuery(DBCore.EDatabaseType? databaseType, string query)
        {
            this._databaseType = databaseType;
            // Only the name is stored, so it is taken from the settings of the type.
            this._databaseTypeName = databaseType == null ? null : DBCore.DBManager.Settings.Values.FirstOrDefault(s => s.DatabaseType == databaseType)?.Name;
            this._query = query;
        }

        public TypedQuery()
        {
        }
    }
}
