/*
 * Defines an application exception that carries only a message.
 */
namespace IxbeDor.Insight.DatabaseUpdater.Core
{
    public class DBUpdaterException : System.ApplicationException
    {
        public DBUpdaterException(string aMessage)
            : base(aMessage)
        {
        }
    }
}
