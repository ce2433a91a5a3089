using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// WCF fault contract telling a client that the database is not one it can use.
    /// </summary>
    [DataContract]
    public class IxbeDorDBExceptionFault
    {
        public IxbeDorDBExceptionFault(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }
    }
}
