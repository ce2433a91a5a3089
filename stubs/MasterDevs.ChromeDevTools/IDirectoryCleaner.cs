// Stand-in for MasterDevs.ChromeDevTools.IDirectoryCleaner.
using System.IO;

namespace MasterDevs.ChromeDevTools
{
    public interface IDirectoryCleaner
    {
        void Delete(DirectoryInfo dir);
    }
}
