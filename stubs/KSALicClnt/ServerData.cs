// Stand-in for Galtarix.SAL.Client.ServerData<T> of the licence-server client library: one value
// read from a licence server.
namespace Galtarix.SAL.Client
{
    public class ServerData<T>
    {
        public ServerData(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
