// Stand-in for MasterDevs.ChromeDevTools.ChromeSessionInfo: one DevTools target as /json lists it.
namespace MasterDevs.ChromeDevTools
{
    public class ChromeSessionInfo
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string WebSocketDebuggerUrl { get; set; }

        public string DevtoolsFrontendUrl { get; set; }
    }
}
