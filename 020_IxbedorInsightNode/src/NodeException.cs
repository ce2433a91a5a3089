/*
 * Defines this node's exception type with the standard constructors, including the protected one
 * that rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Ixbedor.Insight.Node
{
    [Serializable]
    public class NodeException : Exception
    {
        public NodeException() { }
        public NodeException(string message) : base(message) { }
        public NodeException(string message, Exception inner) : base(message, inner) { }
        protected NodeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
