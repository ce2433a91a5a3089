// Stand-in for Rebex.Net.FtpItemCollection (paid Rebex.Ftp): an FTP listing.
using System.Collections.Generic;

namespace Rebex.Net
{
    public class FtpItemCollection : List<FtpItem>
    {
    }
}
