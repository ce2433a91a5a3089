/*
 * File server kind: FTP, with or without SSL, or SFTP over SSH.
 */
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum ServerType
    {
        [Description("FTP or FTP/SSL")]
        Ftp,
        [Description("FTP over SSH")]
        SFtp
    }
}
