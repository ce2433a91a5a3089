/*
 * A serializable execution step whose only state is a list of document reference categories, which
 * starts empty.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [System.Serializable]
    public class RemoveInvalidRowStep : ExecutionStep
    {
        private List<DocumentReferenceCategory> _documents = new List<DocumentReferenceCategory>();
        public List<DocumentReferenceCategory> Documents
        {
            get { return _documents; }
            // The setter stores the given list itself, so assigning null leaves Documents null.
            set { _documents = value; }
        }      
    }
}
