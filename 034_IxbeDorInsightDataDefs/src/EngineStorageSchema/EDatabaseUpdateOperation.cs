/*
 * Operations on a database item: create, rename, change or drop, with the values 0 to 3.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    [DataContract]
    public enum EDatabaseUpdateOperation
    {
        [EnumMember]
        Create,
        [EnumMember]
        Rename,
        [EnumMember]
        Change,
        [EnumMember]
        Drop
    }
}
