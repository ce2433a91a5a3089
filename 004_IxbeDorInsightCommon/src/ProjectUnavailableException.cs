/*
 * Signals that services are unavailable, passing the message and the ServicesUnavailable type to
 * InsightException.
 */
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.Common
{
    public class ProjectUnavailableException : InsightException
    {
        public ProjectUnavailableException(string message)
            : base(message, InsightExceptionType.ServicesUnavailable)
        {
        }
    }
}
