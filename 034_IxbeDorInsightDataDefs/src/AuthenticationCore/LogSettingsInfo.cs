using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The insight log's settings and state: the level that is logged (kept in the insight
    /// object settings under "LogLevel") and how many records the log holds between which dates.
    /// </summary>
    [DataContract]
    [Serializable]
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Wcf, Category = "LogSettingsInfo", DocumentBuilder = typeof(Builders.LogSettingsInfoBuilder))]
    public class LogSettingsInfo : InsightObject
    {
        public LogSettingsInfo()
        {
        }

        public LogSettingsInfo(ELogLevel logLevel, long recordsCount, DateTime firstRecordDate, DateTime lastRecordDate)
        {
            LogLevel = logLevel;
            RecordsCount = recordsCount;
            FirstRecordDate = firstRecordDate;
            LastRecordDate = lastRecordDate;
        }

        [DataMember]
        public ELogLevel LogLevel { get; set; }

        [DataMember]
        public long RecordsCount { get; set; }

        [DataMember]
        public DateTime FirstRecordDate { get; set; }

        [DataMember]
        public DateTime LastRecordDate { get; set; }
    }
}
