// Stand-in for MasterDevs.ChromeDevTools.StubbornDirectoryCleaner: deletes a folder, retrying while
// an exiting browser still holds files in it.
using System.IO;
using System.Threading;

namespace MasterDevs.ChromeDevTools
{
    public class StubbornDirectoryCleaner : IDirectoryCleaner
    {
        public void Delete(DirectoryInfo dir)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    dir.Refresh();
                    if (dir.Exists)
                        dir.Delete(true);
                    return;
                }
                catch (IOException) when (attempt < 10)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
