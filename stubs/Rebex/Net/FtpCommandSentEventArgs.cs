// Stand-in for Rebex.Net.FtpCommandSentEventArgs and its handler (paid Rebex.Ftp): a command line
// sent to the server.
using System;

namespace Rebex.Net
{
    public delegate void FtpCommandSentEventHandler(object sender, FtpCommandSentEventArgs e);

    public class FtpCommandSentEventArgs : EventArgs
    {
        public FtpCommandSentEventArgs(string command)
        {
            Command = command;
        }

        public string Command { get; }
    }
}
