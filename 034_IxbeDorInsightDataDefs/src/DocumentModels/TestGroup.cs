/*
 * Groups test cases by reference into a named repository document. The TestCases setter swaps null
 * for an empty list, and ToString reports the number of references held.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = nameof(TestGroup), DocumentBuilder = typeof(TestGroupBuilder),
        DocumentType = EDocumentType.Data, CanSaveData = false)]
    [DataContract(IsReference = true)]
    public sealed class TestGroup : RepositoryDocument
    {
        private List<DocumentReference<TestCase>> testCases = new List<DocumentReference<TestCase>>();

        [DataMember]
        [DisplayName("Test Cases")]
        [Description("")]
        public List<DocumentReference<TestCase>> TestCases
        {
            get { return testCases; }
            set { testCases = value ?? new List<DocumentReference<TestCase>>(); }
        }

        /// <summary>
        /// For a group named "Smoke" with three references this gives "Smoke",
        /// {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, 3 case(s). The count is of references, not of
        /// test cases loaded.
        /// </summary>
        public override string ToString() => $"\"{Name}\", {Id:B}, {TestCases.Count} case(s)";
    }
}
