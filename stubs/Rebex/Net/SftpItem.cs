// Stand-in for Rebex.Net.SftpItem (paid Rebex.Sftp): one entry of an SFTP listing.
using System;
using Rebex.IO;

namespace Rebex.Net
{
    public class SftpItem : FileSystemItem
    {
        public SftpItem(string name, bool isFile, long size, DateTime modified) : base(name, isFile, size, modified)
        {
        }
    }
}
