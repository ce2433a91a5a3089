/*
 * Request methods GET (0) and POST (1) for data contracts.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EWSRequestType
    {
        [EnumMember]
        GET = 0,
        [EnumMember]
        POST
    }
}
