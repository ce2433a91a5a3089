using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// WCF data contract that carries a database failure to clients.
    /// </summary>
    [DataContract]
    public class IxbeDorDBExceptionFault
    {
        public IxbeDorDBExceptionFault()
        {
        }

        public IxbeDorDBExceptionFault(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }
    }
}
