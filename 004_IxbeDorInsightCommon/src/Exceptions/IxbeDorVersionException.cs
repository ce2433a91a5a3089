/*
 * Serializable exception that takes only a message.
 */
using System;

namespace IxbeDor.Insight.Common.Exceptions
{
    [Serializable]
    public class IxbeDorVersionException : Exception
    {
        public IxbeDorVersionException(string message) : base(message)
        {
        }
    }
}
