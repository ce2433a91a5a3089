// Stand-in for MasterDevs.ChromeDevTools.ICommand<T>: a DevTools command whose result is read as T.
namespace MasterDevs.ChromeDevTools
{
    public interface ICommand<T>
    {
    }
}
