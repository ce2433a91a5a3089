/*
 * Declares one method that returns an error message string for a client.
 */
namespace IxbeDor.Insight.Common.Exceptions
{
    public interface IErrorMessageForClientProvider
    {
        string GetErrorMessageForClient();
    }
}
