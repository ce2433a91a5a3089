namespace IxbeDor.Insight.Storage
{
    #region Using Directives

    using System.Runtime.Serialization;

    #endregion // Using Directives

    /// <summary>
    /// Describes type of entity to be executed by executor.
    /// </summary>
    [DataContract]
    public enum EExecuteObject
    {
        /// <summary>
        /// Record to execute.
        /// </summary>
        [EnumMember]
        Record = 0,

        /// <summary>
        /// Metric to execute.
        /// </summary>
        [EnumMember]
        Metric,

        /// <summary>
        /// TT to execute.
        /// </summary>
        [EnumMember]
        TT,

        /// <summary>
        /// Process to execute.
        /// </summary>
        [EnumMember]
        Process,

        /// <summary>
        /// Query to execute.
        /// </summary>
        [EnumMember]
        Query,

        /// <summary>
        /// External program to execute.
        /// </summary>
        [EnumMember]
        ExternalProgram,

        /// <summary>
        /// Ftp-Downloader to execute.
        /// </summary>
        [EnumMember]
        FtpDownloader,
        
        /// <summary>
        /// Data Deletion to Execute.
        /// </summary>
        [EnumMember]
        DataDelete,
        
        /// <summary>
        /// Data Load Task to Execute.
        /// </summary>
        [EnumMember]
        DataLoadTask,

        /// <summary>
        /// File Parser to Execute.
        /// </summary>
        [EnumMember]
        FileParser,

        /// <summary>
        /// Step to Execute.
        /// </summary>
        [EnumMember]
        Step,

        /// <summary>
        /// Task to Execute.
        /// </summary>
        [EnumMember]
        Task,

        // Names the service (012/035) reads
        [EnumMember]
        Alert,
        [EnumMember]
        Calendar,
        [EnumMember]
        DataMart,
        [EnumMember]
        DataTable,
        [EnumMember]
        Dimension,
        [EnumMember]
        Input,
        [EnumMember]
        List,
        [EnumMember]
        MetricPool,
        [EnumMember]
        Node,
        [EnumMember]
        Procedure,
        [EnumMember]
        Segment
    }
}
