/*
 * Data contracts for picking admin documents by category. Each category either takes all of its
 * documents or lists the chosen ones by id and name. Overwrite is settable both for a whole
 * category and for a single document.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class SelectedAdminData
    {
        [DataMember]
        public List<SelectedAdminCategory> SelectedCategories
        {
            get;
            set;
        }

        public SelectedAdminData()
        {
            // A new selection starts with no categories, not null.
            SelectedCategories = new List<SelectedAdminCategory>();
        }
    }

    [DataContract]
    public class SelectedAdminCategory
    {
        [DataMember]
        public bool AllDocs
        {
            get;
            set;
        }

        [DataMember]
        public List<SelectedAdminDocument> SelectedDocuments
        {
            get;
            set;
        }
        
        [DataMember]
        public string Category
        {
            get;
            set;
        }

        [DataMember]
        public bool Overwrite
        {
            get;
            set;
        }

        /// <summary>
        /// The document list starts empty, and Overwrite stays false until set. No parameterless
        /// constructor exists; DataContractSerializer does not need one.
        /// </summary>
        public SelectedAdminCategory(bool allDocs, string category)
        {
            this.AllDocs = allDocs;
            this.Category = category;
            this.SelectedDocuments = new List<SelectedAdminDocument>();
        }
    }

    [DataContract]
    public class SelectedAdminDocument
    {
        [DataMember]
        public Guid Id
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public bool Overwrite
        {
            get; set;
        }

        /// <summary>
        /// Overwrite starts false.
        /// </summary>
        public SelectedAdminDocument(Guid id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
    }
}
