using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using System.ServiceProcess;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    /// <summary>
    /// Three outcomes for the background service check. VersionNotSupported is a separate state
    /// from both Exists and DoesNotExist.
    /// </summary>
    public enum InsightServiceExistance
    {
        Exists,
        DoesNotExist,
        VersionNotSupported,
    }
    /// <summary>
    /// Write message delegate type to record install logs
    /// </summary>
    public delegate void WriteInstallLogDelegate(string strMsg);
 }
