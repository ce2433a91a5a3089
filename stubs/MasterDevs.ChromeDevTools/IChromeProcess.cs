// Stand-in for MasterDevs.ChromeDevTools.IChromeProcess: a browser reachable on a DevTools port.
using System;
using System.Threading.Tasks;

namespace MasterDevs.ChromeDevTools
{
    public interface IChromeProcess : IDisposable
    {
        Uri RemoteDebuggingUri { get; }

        Task<ChromeSessionInfo[]> GetSessionInfo();

        Task<ChromeSessionInfo> StartNewSession();

        Task CloseSession(ChromeSessionInfo session);
    }
}
