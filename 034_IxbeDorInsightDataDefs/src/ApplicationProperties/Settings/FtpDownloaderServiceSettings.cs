using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ApplicationProperties.Settings
{
    /// <summary>
    /// Settings of the FTP/SFTP download of data files and of their GPG decryption.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FtpDownloaderServiceSettings
    {
        /// <summary>
        /// Milliseconds to wait for an aborted transfer to end.
        /// </summary>
        [DataMember]
        public int FtpClientAbortTimeout { get; set; } = 30000;

        /// <summary>
        /// Milliseconds of the FTP/SFTP client timeout.
        /// </summary>
        [DataMember]
        public int FtpClientTimeout { get; set; } = 60000;

        /// <summary>
        /// Milliseconds a GPG run may take.
        /// </summary>
        [DataMember]
        public int GpgTimeout { get; set; } = 60000;

        [DataMember]
        public string GpgHome { get; set; }

        [DataMember]
        public string GpgPath { get; set; }

        /// <summary>
        /// Bytes written to the local file at once.
        /// </summary>
        [DataMember]
        public int WriteBufferLength { get; set; } = 65536;

        /// <summary>
        /// Downloads running at the same time.
        /// </summary>
        [DataMember]
        public int MaximumParallelConnectionsLimit { get; set; } = 4;
    }
}
