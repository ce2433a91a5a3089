// Stand-in for Rebex.Security.Certificates.ValidationOptions (paid Rebex.Common): checks to skip.
using System;

namespace Rebex.Security.Certificates
{
    [Flags]
    public enum ValidationOptions
    {
        None = 0
    }
}
