// Stand-in for MasterDevs.ChromeDevTools.RemoteChromeProcess: lists, opens and closes targets
// (tabs) through the browser's DevTools HTTP endpoints (/json/list, /json/new, /json/close).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MasterDevs.ChromeDevTools
{
    public class RemoteChromeProcess : IChromeProcess
    {
        private readonly HttpClient http;

        public RemoteChromeProcess(Uri remoteDebuggingUri)
        {
            RemoteDebuggingUri = remoteDebuggingUri;
            http = new HttpClient { BaseAddress = remoteDebuggingUri };
        }

        public Uri RemoteDebuggingUri { get; }

        public async Task<ChromeSessionInfo[]> GetSessionInfo()
        {
            var json = await http.GetStringAsync("/json/list").ConfigureAwait(false);
            return JsonConvert.DeserializeObject<ChromeSessionInfo[]>(json);
        }

        public async Task<ChromeSessionInfo> StartNewSession()
        {
            // Newer browsers only open a target on PUT; the reply is the new target's description.
            using (var request = new HttpRequestMessage(HttpMethod.Put, "/json/new?about:blank"))
            using (var response = await http.SendAsync(request).ConfigureAwait(false))
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException($"DevTools refused a new target ({(int)response.StatusCode}): {json}");
                return JsonConvert.DeserializeObject<ChromeSessionInfo>(json);
            }
        }

        public async Task CloseSession(ChromeSessionInfo session)
        {
            using (var response = await http.GetAsync("/json/close/" + session.Id).ConfigureAwait(false))
            {
                // A target that is already gone answers 404; there is nothing left to close then.
            }
        }

        public virtual void Dispose()
        {
            http.Dispose();
        }
    }
}
