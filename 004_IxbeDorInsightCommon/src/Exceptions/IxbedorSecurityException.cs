/*
 * A serializable exception offering only an empty constructor and one that takes a message.
 */
using System;

namespace IxbeDor.Insight.Common.Exceptions
{
    [Serializable]
    public class IxbedorSecurityException : Exception
    {
        public IxbedorSecurityException()
        {
        }

        public IxbedorSecurityException(string message) : base(message) { }
    }
}
