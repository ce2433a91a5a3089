/*
 * Declares three database kinds as a data-contract enum, serialized by member name.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DatabaseManager
{
    [DataContractAttribute]
       public enum EDataBaseType
       {
           [EnumMemberAttribute]
           Repository = 0,
           [EnumMemberAttribute]
           Deploy = 1,
           /// <summary>
           /// Unknown is 2, not 0, so a default-initialized value reads as Repository.
           /// </summary>
           [EnumMemberAttribute]
           Unknown = 2
       }
}
