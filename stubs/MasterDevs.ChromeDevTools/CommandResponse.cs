// Stand-in for MasterDevs.ChromeDevTools.CommandResponse<T>: a successful answer with its result.
namespace MasterDevs.ChromeDevTools
{
    public class CommandResponse<T> : ICommandResponse
    {
        public long Id { get; set; }

        public string Method { get; set; }

        public T Result { get; set; }
    }
}
