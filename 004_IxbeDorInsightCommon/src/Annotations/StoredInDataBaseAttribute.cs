/*
 * Marks a property with its name in a stored document and, optionally, the document part that
 * holds it. Both values are set once by a constructor and exposed read-only, and the attribute can
 * be applied only once per property.
 */
using System;

namespace IxbeDor.Insight.Common.Annotations
{
    [AttributeUsage (AttributeTargets.Property, AllowMultiple=false)]
    public class StoredInDataBaseAttribute: System.Attribute
    {
        private readonly string _attributeName;
        private readonly string _documentPart;

        /// <summary>
        /// The single-argument form leaves DocumentPart null.
        /// </summary>
        public StoredInDataBaseAttribute(string attributeName)
            : this(attributeName, null)
        {
        
        }

        /// <summary>
        /// Defines document attribute
        /// </summary>
        /// <param name="attributeName">Attribute name in Document (ex. "MSISDN")</param>
        /// <param name="documentPart">Document Part in MongoDB (ex. "TimeStamp")</param>
        public StoredInDataBaseAttribute(string attributeName, string documentPart)
        {
            _attributeName = attributeName;
            _documentPart = documentPart;
        }

        public string AttributeName
        {
            get { return _attributeName; }
        }

        public string DocumentPart
        {
            get { return _documentPart; }
        }
    }
}
