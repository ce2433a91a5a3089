// Stand-in for Rebex.Net.SftpItemCollection (paid Rebex.Sftp): an SFTP listing.
using System.Collections.Generic;

namespace Rebex.Net
{
    public class SftpItemCollection : List<SftpItem>
    {
    }
}
