// Stand-in for MasterDevs.ChromeDevTools.ChromeSession: sends commands as DevTools JSON messages
// ({"id","method","params"}) over the target's WebSocket and matches each reply by id. The method
// name comes from the command class's [Command] attribute, the params from its non-null
// properties (camelCase). Events the browser sends are read and dropped.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MasterDevs.ChromeDevTools
{
    public class ChromeSession : IChromeSession
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        });

        private readonly Uri endpoint;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly CancellationTokenSource closing = new CancellationTokenSource();
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<long, TaskCompletionSource<JObject>>();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private long lastId;

        public ChromeSession(string endpointUrl)
        {
            endpoint = new Uri(endpointUrl);
        }

        internal void Connect()
        {
            socket.ConnectAsync(endpoint, closing.Token).GetAwaiter().GetResult();
            Task.Run(ReceiveLoop);
        }

        public async Task<ICommandResponse> SendAsync<T>(ICommand<T> command, CancellationToken cancellationToken = default)
        {
            var attribute = command.GetType().GetCustomAttribute<CommandAttribute>(true)
                ?? throw new ArgumentException($"{command.GetType().Name} names no DevTools method ([Command] missing)");
            var id = Interlocked.Increment(ref lastId);
            var message = new JObject
            {
                ["id"] = id,
                ["method"] = attribute.MethodName,
                ["params"] = JObject.FromObject(command, Serializer)
            };
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = reply;
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }

            JObject answer;
            using (cancellationToken.Register(() => reply.TrySetCanceled()))
                answer = await reply.Task.ConfigureAwait(false);

            if (answer["error"] is JObject error)
                return new ErrorResponse { Id = id, Method = attribute.MethodName, Error = error.ToObject<Error>() };
            var result = answer["result"] as JObject ?? new JObject();
            return new CommandResponse<T> { Id = id, Method = attribute.MethodName, Result = result.ToObject<T>() };
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[64 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult received;
                        do
                        {
                            received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), closing.Token).ConfigureAwait(false);
                            if (received.MessageType == WebSocketMessageType.Close)
                                return;
                            message.Write(buffer, 0, received.Count);
                        }
                        while (!received.EndOfMessage);

                        var json = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                        var id = json["id"];
                        // A message without an id, such as an event, is dropped in this stub,
                        // unlike the library's session, which passes events to handlers registered
                        // with Subscribe.
                        if (id != null && pending.TryRemove(id.Value<long>(), out var reply))
                            reply.TrySetResult(json);
                    }
                }
            }
            catch (Exception ex)
            {
                foreach (var key in pending.Keys)
                    if (pending.TryRemove(key, out var reply))
                        reply.TrySetException(new IOException("DevTools connection lost", ex));
            }
            finally
            {
                foreach (var key in pending.Keys)
                    if (pending.TryRemove(key, out var reply))
                        reply.TrySetException(new IOException("DevTools connection closed"));
            }
        }

        public void Dispose()
        {
            try
            {
                if (socket.State == WebSocketState.Open)
                    socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(TimeSpan.FromSeconds(2));
            }
            catch (Exception)
            {
                // The browser may already have dropped the connection.
            }
            closing.Cancel();
            socket.Dispose();
        }
    }
}
