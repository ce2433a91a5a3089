// Stand-in for Rebex.IO.FileSystemItem (paid Rebex libraries): one entry of a remote listing.
using System;

namespace Rebex.IO
{
    public abstract class FileSystemItem
    {
        protected FileSystemItem(string name, bool isFile, long size, DateTime modified)
        {
            Name = name;
            IsFile = isFile;
            Size = size;
            Modified = modified;
        }

        public string Name { get; }

        public bool IsFile { get; }

        public long Size { get; }

        public DateTime Modified { get; }
    }
}
