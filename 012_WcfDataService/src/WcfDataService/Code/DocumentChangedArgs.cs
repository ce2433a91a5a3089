using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace WcfDataService.Code
{
    /// <summary>
    /// Описывает измененный документ.
    /// </summary>
    public class DocumentChangedArgs
    {
        /// <summary>
        /// The _operation.
        /// </summary>
        private readonly EOperationType _operation;

        /// <summary>
        /// The documents.
        /// </summary>
        private readonly IEnumerable<IIdentifiable> _documents;
        /// <summary>
        /// Descriptors of the changed documents, kept alongside them for consumers that need id,
        /// category and name.
        /// </summary>
        private readonly IEnumerable<DocumentDescriptor> _descriptors;

        /// <summary>
        /// The sequences are stored as passed, not copied, so a lazy sequence is enumerated each
        /// time a consumer reads it.
        /// </summary>
        public DocumentChangedArgs(EOperationType operation, IEnumerable<IIdentifiable> documents, IEnumerable<DocumentDescriptor> descriptors)
        {
            _operation = operation;
            _documents = documents;
            _descriptors = descriptors;
        }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        public EOperationType Operation => _operation;

        /// <summary>
        /// Gets the documents.
        /// </summary>
        public IEnumerable<IIdentifiable> Documents => _documents;

        /// <summary>
        /// Gets the descriptors passed to the constructor, in the same form.
        /// </summary>
        public IEnumerable<DocumentDescriptor> Descriptors => _descriptors;
    }
}
