/*
 * Maps one audit row from an IDataRecord onto serializable properties. Columns are read by
 * position, so the query's column order must match the constructor. Database NULLs become null
 * strings, Guid.Empty or DateTime.MinValue.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    /// <summary>
    /// One audited change of a document: when, by whom, on which document and what was done.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AuditEntry
    {
        public AuditEntry()
        {
        }

        /// <summary>
        /// Reads one row whose columns come in the order DATE, USERID, DOCUMENTCATEGORY,
        /// DOCUMENTNAME, OPERATIONTYPE, TRANSACTIONID, ADDITIONALINFO, USERNAME.
        /// </summary>
        public AuditEntry(IDataRecord record)
        {
            Date = record.IsDBNull(0) ? DateTime.MinValue : record.GetDateTime(0);
            UserId = ReadGuid(record, 1);
            DocumentCategory = ReadString(record, 2);
            DocumentName = ReadString(record, 3);
            string operation = ReadString(record, 4);
            if (!string.IsNullOrEmpty(operation))
            {
                // The text is matched case-insensitively against the enum names. Text that names
                // no member throws ArgumentException, while a NULL or empty column leaves
                // OperationType at its default.
                OperationType = (EOperationType)Enum.Parse(typeof(EOperationType), operation, true);
            }
            TransactionId = ReadGuid(record, 5);
            Additionalinfo = ReadString(record, 6);
            UserName = ReadString(record, 7);
        }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string DocumentCategory { get; set; }

        [DataMember]
        public string DocumentName { get; set; }

        [DataMember]
        public EOperationType OperationType { get; set; }

        [DataMember]
        public Guid TransactionId { get; set; }

        [DataMember]
        public string Additionalinfo { get; set; }

        private static string ReadString(IDataRecord record, int index)
        {
            // Any non-null column type is accepted and turned into text by Convert.ToString.
            return record.IsDBNull(index) ? null : Convert.ToString(record.GetValue(index));
        }

        private static Guid ReadGuid(IDataRecord record, int index)
        {
            if (record.IsDBNull(index))
                return Guid.Empty;
            object value = record.GetValue(index);
            Guid result;
            // Accepts a column returned either as a Guid or as text. Text that is not a valid Guid
            // reads as Guid.Empty, just like a NULL, so the two cannot be told apart afterwards.
            return value is Guid guid ? guid : Guid.TryParse(Convert.ToString(value), out result) ? result : Guid.Empty;
        }
    }
}
