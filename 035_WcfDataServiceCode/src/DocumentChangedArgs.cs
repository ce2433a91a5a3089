/*
 * Immutable record of one document change: the operation performed plus the affected documents and
 * their descriptors, set once in the constructor and exposed through read-only properties.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace WcfDataService.Code {
    public class DocumentChangedArgs {
        private readonly EOperationType _operation;
        private readonly IEnumerable<IIdentifiable> _documents;
        private readonly IEnumerable<DocumentDescriptor> _descriptors;

        /// <summary>
        /// Either collection may be null, so consumers must check Documents and Descriptors before
        /// enumerating them.
        /// </summary>
        public DocumentChangedArgs(EOperationType operation, [CanBeNull] IEnumerable<IIdentifiable> documents, [CanBeNull] IEnumerable<DocumentDescriptor> descriptors) {
            _operation = operation;
            _documents = documents;
            _descriptors = descriptors;
        }

        public EOperationType Operation {
            get {
                return _operation;
            }
        }

        public IEnumerable<IIdentifiable> Documents {
            get {
                return _documents;
            }
        }

        public IEnumerable<DocumentDescriptor> Descriptors {
            get {
                return _descriptors;
            }
        }
    }
}
