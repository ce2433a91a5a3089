/*
 * Exception for failures in the client-side transport, with a default message for a failed
 * connection.
 */
using System;

namespace IxbeDor.Insight.CommLib
{
    public class TransportException : Exception
    {
        public TransportException()
            : base("Connection to Server failed.")
        { }

        public TransportException(string s)
            : base(s)
        {
        }
    }
}
