/*
 * Weekend scheduling choices, from Default at 0 to StopWeekend at 4. The first three members carry
 * Description display text, while ExecuteOnWeekends and StopWeekend have none.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Reports
{
    [DataContract]
    public enum EWeekendScheduleType
    {
        [Description("Default")]
        [EnumMember]
        Default,

        [Description("Do not generate")]
        [EnumMember]
        DoNotGenerate,

        [Description("Generate on next weekday")]
        [EnumMember]
        GenerateOnNextWeekday,

        // Names the service (012/035) reads
        [EnumMember]
        ExecuteOnWeekends,
        [EnumMember]
        StopWeekend
    }
}
