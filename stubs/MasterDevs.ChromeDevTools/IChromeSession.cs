// Stand-in for MasterDevs.ChromeDevTools.IChromeSession: one DevTools connection to a target.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MasterDevs.ChromeDevTools
{
    public interface IChromeSession : IDisposable
    {
        Task<ICommandResponse> SendAsync<T>(ICommand<T> command, CancellationToken cancellationToken = default);
    }
}
