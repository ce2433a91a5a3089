// Stand-in for MasterDevs.ChromeDevTools.ChromeSessionFactory: opens the WebSocket of a target.
namespace MasterDevs.ChromeDevTools
{
    public class ChromeSessionFactory
    {
        public IChromeSession Create(ChromeSessionInfo sessionInfo)
        {
            return Create(sessionInfo.WebSocketDebuggerUrl);
        }

        public IChromeSession Create(string endpointUrl)
        {
            var session = new ChromeSession(endpointUrl);
            session.Connect();
            return session;
        }
    }
}
