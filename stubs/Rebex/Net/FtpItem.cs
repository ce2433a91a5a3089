// Stand-in for Rebex.Net.FtpItem (paid Rebex.Ftp): one entry of an FTP listing.
using System;
using Rebex.IO;

namespace Rebex.Net
{
    public class FtpItem : FileSystemItem
    {
        public FtpItem(string name, bool isFile, long size, DateTime modified) : base(name, isFile, size, modified)
        {
        }
    }
}
