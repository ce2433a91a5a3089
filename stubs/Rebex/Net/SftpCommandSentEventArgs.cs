// Stand-in for Rebex.Net.SftpCommandSentEventArgs and its handler (paid Rebex.Sftp): a request sent
// to the server.
using System;

namespace Rebex.Net
{
    public delegate void SftpCommandSentEventHandler(object sender, SftpCommandSentEventArgs e);

    public class SftpCommandSentEventArgs : EventArgs
    {
        public SftpCommandSentEventArgs(string command)
        {
            Command = command;
        }

        public string Command { get; }
    }
}
