/*
 * A tenant document whose id is stored as Name, alongside the customer name, admin connection,
 * data folder, active flag, server id and an encrypted administrator password. A plain-text
 * password arrives through JsonAdminPassword and is encrypted with CryptoManager after
 * deserialization. AdministratorPassword decrypts on each read. Equality and hashing depend only
 * on TenantId and the exact runtime type. The check combines the admin connection checks with a
 * required, non-blank tenant id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Tenants.Builders;
using IxbeDor.Insight.DBCore;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Tenants
{
    [Serializable]
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Tenant", DocumentBuilder = typeof(TenantDocumentBuilder))]
    [DisplayName("Tenant")]
    public class Tenant : BaseMultiTenancyDocument, ICheckDocument
    {
        public Tenant()
        {
        }

        /// <summary>
        /// JsonAdminPassword reads back the encrypted value but writes to a separate field. An
        /// unchanged round-tripped value equals CryptedAdministratorPassword and is left alone. A
        /// different non-null incoming value is treated as plain text and encrypted.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Running after deserialization means both password members are already filled,
            // whatever order they arrived in. A null incoming value keeps the stored encrypted
            // password.
            if (jsonAdminPasspord != null && jsonAdminPasspord != CryptedAdministratorPassword)
                CryptedAdministratorPassword = CryptoManager.Crypt(jsonAdminPasspord);
        }

        public Tenant(String tenantId, ConnectionInformation adminConnection)
        {
            // Name doubles as the tenant id, so renaming a tenant changes its equality and hash.
            Name = tenantId;
            AdminConnection = adminConnection;
        }

        public String TenantId
        {
            get { return Name; }
        }

        [DataMember]
        [XmlAttribute]
        [DisplayName("Tenant Id")]
        public override String Name { get; set; }

        [DataMember]
        [DisplayName("Customer name")]
        public string CustomerName { get; set; }

        [DataMember]
        [DisplayName("Administration database")]
        public ConnectionInformation AdminConnection { get; set; }

        [DataMember]
        [DisplayName("Data folder")]
        public String TenantDataFolder { get; set; }

        [DataMember]
        [DisplayName("Is Active")]
        public bool IsActive { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string AdministratorPassword
        {
            get
            {
                // The password is decrypted on every read and nothing is cached.
                return CryptoManager.Decrypt(CryptedAdministratorPassword);
            }
        }

        [DataMember]
        public string CryptedAdministratorPassword { get; set; }

        [DataMember]
        [DisplayName("Allow administrator to create new projects")]
        public bool CanCreateProject { get; set; }

        /// <summary>
        /// This field holds only the incoming value and is read solely by OnDeserialized.
        /// </summary>
        private string jsonAdminPasspord;
        [DataMember]
        [XmlIgnore]
        [DisplayName("Administrator password")]
        public string JsonAdminPassword
        {
            // The getter returns the encrypted value, so data-contract output carries the
            // encrypted form. XmlIgnore keeps this member out of XML.
            get { return CryptedAdministratorPassword; }
            set { jsonAdminPasspord = value; }
        }

        [DataMember] 
        public Guid? DatabaseServerId { get; set; }

        /// <summary>
        /// This method is virtual, and DefaultTenant overrides it to return an empty string.
        /// </summary>
        public virtual String GetLicenseDirectory()
        {
            return TenantId;
        }

        private bool Equals(Tenant other)
        {
            // The comparison is ordinal and case-sensitive, so "a" and "A" differ and two null ids
            // count as equal.
            return string.Equals(TenantId, other.TenantId);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check makes a Tenant and a DefaultTenant unequal even when both have
            // an empty id.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Tenant)obj);
        }

        public override int GetHashCode()
        {
            // A null id hashes to 0, matching Equals, which treats null ids as equal.
            return TenantId == null ? 0 : TenantId.GetHashCode();
        }

        List<DocumentErrorArgs> ICheckDocument.CheckDocument(IDocumentStorage repository)
        {
            // Starts from the admin connection check results and appends to them. A
            // whitespace-only id such as "  " counts as empty.
            var documentErrorses = ConnectionInformationChecker.CheckSaving(AdminConnection);
            if (String.IsNullOrWhiteSpace(TenantId))
            {
                DocumentErrorArgs documentError = DocumentErrorArgs.CreateSave("TenantId cannot be empty.");
                documentErrorses.Add(documentError);
            }
            return documentErrorses;
        }
    }
}
