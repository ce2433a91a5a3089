// Stand-in for MasterDevs.ChromeDevTools.ErrorResponse: the browser refused a command.
namespace MasterDevs.ChromeDevTools
{
    public class ErrorResponse : ICommandResponse
    {
        public long Id { get; set; }

        public string Method { get; set; }

        public Error Error { get; set; }
    }

    public class Error
    {
        public long Code { get; set; }

        public string Message { get; set; }
    }
}
