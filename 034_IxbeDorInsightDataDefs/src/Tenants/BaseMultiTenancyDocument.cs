/*
 * An abstract document base for DatabaseServer and Tenant. Its KnownType and XmlInclude attributes
 * let both serializers handle either derived type wherever this base type is declared.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Tenants
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(DatabaseServer))]
    [KnownType(typeof(Tenant))]
    [XmlInclude(typeof(DatabaseServer))]
    [XmlInclude(typeof(Tenant))]
    public abstract class BaseMultiTenancyDocument : DocumentBase
    {
        protected BaseMultiTenancyDocument()
        {
        }
    }
}
