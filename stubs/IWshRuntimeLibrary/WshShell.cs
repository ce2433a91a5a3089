// Stand-in for IWshRuntimeLibrary.WshShell (the WScript.Shell COM object): only CreateShortcut.
namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// As the COM object does: returns a shortcut object for the path (its saved values when
        /// the file exists), which answers a cast to IWshShortcut; nothing is written until Save.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcutObject(PathLink).GetTransparentProxy();
        }
    }
}
