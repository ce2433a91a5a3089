// Stand-in for MasterDevs.ChromeDevTools.ICommandResponse: the answer to one command, a
// CommandResponse<T> or an ErrorResponse.
namespace MasterDevs.ChromeDevTools
{
    public interface ICommandResponse
    {
        long Id { get; }

        string Method { get; }
    }
}
